/*
 * Creates the database table that links documents to subsets in a many-to-many relation when this
 * migration is applied. Each row pairs one document id with one subset id, and both ids must point
 * at existing rows.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Persistence.Context;

#nullable disable

namespace Brateria.Dossiers.Persistence.Migrations
{
    public partial class DossiersInitialCreate : Migration
    {

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Document and Subset tables in the Dossiers schema must already exist when this
            // runs, because both foreign keys reference them.
            migrationBuilder.CreateTable(
                name: "X_Subset_Document",
                columns: table => new
                {
                    DocumentsId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SubsetsId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // The two-column key lets a document-subset pair appear only once, so
                    // inserting the same pair twice fails.
                    table.PrimaryKey("PK_X_Subset_Document", x => new { x.DocumentsId, x.SubsetsId });
                    // Deleting a document removes all of its link rows.
                    table.ForeignKey(
                        name: "FK_X_Subset_Document_Document_DocumentsId",
                        column: x => x.DocumentsId,
                        principalSchema: "Dossiers",
                        principalTable: "Document",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a subset likewise removes its link rows, leaving the documents
                    // themselves in place.
                    table.ForeignKey(
                        name: "FK_X_Subset_Document_Subset_SubsetsId",
                        column: x => x.SubsetsId,
                        principalSchema: "Dossiers",
                        principalTable: "Subset",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}

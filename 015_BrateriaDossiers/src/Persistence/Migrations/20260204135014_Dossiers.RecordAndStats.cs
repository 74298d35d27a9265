/*
 * Changes the Dossiers schema in three ways: it adds a remover reference to Dossier, adds a
 * statistics link to Document, and creates three tables, DossierStats, DocumentStats and the
 * self-referencing DocumentRecord. Up builds these in dependency order. Down removes them in an
 * order the database will accept: constraints pointing into a table go before that table, and
 * indexes and keys on a column go before that column. Every new table and every foreign key
 * principal is in the Dossiers schema.
 */
using System;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Brateria.Dossiers.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class DossiersRecordAndStats : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The reverse of Down: the new columns first, then the three tables, then their indexes
            // and the constraints pointing into them. Column types are left to the provider.
            migrationBuilder.AddColumn<int>(
                name: "RemovedByUserId",
                table: "Dossier",
                schema: "Dossiers",
                nullable: true);

            // Nullable, so Document rows already present receive NULL instead of needing a
            // default. A NULL value is not checked against DocumentStats, so those rows already
            // satisfy the foreign key added at the end of Up.
            migrationBuilder.AddColumn<Guid>(
                name: "DocumentStatsId",
                table: "Document",
                schema: "Dossiers",
                nullable: true);

            // Holds descriptive columns such as Name, ApplicantName, Deadline and the creator and
            // remover ids, next to Count and ProgressPercentage. DossierId has no foreign key
            // here, so the database does not tie a stats row to an existing Dossier row.
            migrationBuilder.CreateTable(
                name: "DossierStats",
                schema: "Dossiers",
                columns: table => new
                {
                    DossierId = table.Column<int>(nullable: false),
                    TenantId = table.Column<int>(nullable: false),
                    Name = table.Column<string>(maxLength: 255, nullable: false),
                    ApplicantName = table.Column<string>(maxLength: 255, nullable: false),
                    Deadline = table.Column<DateOnly>(nullable: true),
                    CreatedAtUtc = table.Column<DateTime>(nullable: true),
                    CreatedByUserId = table.Column<int>(nullable: false),
                    RemovedByUserId = table.Column<int>(nullable: true),
                    RemovedAtUtc = table.Column<DateTime>(nullable: true),
                    CaseId = table.Column<string>(maxLength: 255, nullable: true),
                    Count = table.Column<int>(nullable: false),
                    ProgressPercentage = table.Column<double>(nullable: false)
                },
                constraints: table =>
                {
                    // Because the key is DossierId itself, at most one DossierStats row can exist
                    // per dossier id. Inserting a second row for, say, dossier 42 fails with a key
                    // violation.
                    table.PrimaryKey("PK_DossierStats", x => x.DossierId);
                    // No onDelete is passed, so the builder's default referential action applies
                    // rather than the explicit Restrict used on the two user keys below.
                    table.ForeignKey(
                        name: "FK_DossierStats_Tenant_TenantId",
                        column: x => x.TenantId,
                        principalSchema: "Dossiers",
                        principalTable: "Tenant",
                        principalColumn: "Id");
                    // Restrict blocks deleting a User while any DossierStats row names that user
                    // as creator.
                    table.ForeignKey(
                        name: "FK_DossierStats_User_CreatedByUserId",
                        column: x => x.CreatedByUserId,
                        principalSchema: "Dossiers",
                        principalTable: "User",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // RemovedByUserId is nullable, so rows with no remover hold NULL and skip this
                    // check. A non-NULL value must match a User id, and that User cannot then be
                    // deleted.
                    table.ForeignKey(
                        name: "FK_DossierStats_User_RemovedByUserId",
                        column: x => x.RemovedByUserId,
                        principalSchema: "Dossiers",
                        principalTable: "User",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Keyed by a Guid Id rather than by DocumentId, so the schema does not stop several
            // stats rows from sharing one DocumentId. DossierId and DocumentId are plain int
            // columns without foreign keys; DossierId gets an index further down.
            migrationBuilder.CreateTable(
                name: "DocumentStats",
                schema: "Dossiers",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    DossierId = table.Column<int>(nullable: false),
                    DocumentId = table.Column<int>(nullable: false),
                    UploadedAt = table.Column<DateTime>(nullable: false),
                    UploadedByUserId = table.Column<int>(nullable: false),
                    FileName = table.Column<string>(maxLength: 255, nullable: false),
                    OriginalFileName = table.Column<string>(maxLength: 255, nullable: false),
                    Comment = table.Column<string>(nullable: true),
                    CommentFromRemoving = table.Column<string>(nullable: true),
                    IsDeleted = table.Column<bool>(nullable: false),
                    TagsRaw = table.Column<string>(nullable: true),
                    ParentDocumentId = table.Column<Guid>(nullable: true),
                    RootDocumentId = table.Column<Guid>(nullable: true),
                    IsRemoved = table.Column<bool>(nullable: false),
                    OrderIndex = table.Column<int>(nullable: false),
                    HierarchyString = table.Column<string>(maxLength: 255, nullable: false),
                    State = table.Column<int>(nullable: false),
                    ProcessState = table.Column<int>(nullable: true),
                    ErrorState = table.Column<int>(nullable: true),
                    SystemNote = table.Column<string>(nullable: false),
                    IsDeduplicated = table.Column<bool>(nullable: true),
                    IsRemovedWithDeduplication = table.Column<bool>(nullable: true),
                    IsRefused = table.Column<bool>(nullable: true),
                    DuplicateCount = table.Column<int>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DocumentStats", x => x.Id);
                    // ParentDocumentId and RootDocumentId point at the Document table, not at
                    // DocumentStats, and use the builder's default delete action. Both are
                    // nullable, so a row without a parent or root stores NULL.
                    table.ForeignKey(
                        name: "FK_DocumentStats_Document_ParentDocumentId",
                        column: x => x.ParentDocumentId,
                        principalSchema: "Dossiers",
                        principalTable: "Document",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_DocumentStats_Document_RootDocumentId",
                        column: x => x.RootDocumentId,
                        principalSchema: "Dossiers",
                        principalTable: "Document",
                        principalColumn: "Id");
                    // Unlike the two document links, the uploader column is required and its key
                    // uses Restrict, so a User referenced as uploader cannot be deleted.
                    table.ForeignKey(
                        name: "FK_DocumentStats_User_UploadedByUserId",
                        column: x => x.UploadedByUserId,
                        principalSchema: "Dossiers",
                        principalTable: "User",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Keyed by Guid and linked to itself: ParentDocumentId and RootDocumentId hold Ids of
            // other DocumentRecord rows, or NULL. IsDuplicate and IsRemoved are required, while
            // IsDeduplicated and IsRemovedWithDeduplication are nullable.
            migrationBuilder.CreateTable(
                name: "DocumentRecord",
                schema: "Dossiers",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    DossierId = table.Column<int>(nullable: false),
                    DocumentId = table.Column<int>(nullable: false),
                    OriginalFileCreatedBy = table.Column<string>(nullable: false),
                    DocumentHash = table.Column<string>(nullable: false),
                    OriginalFileCreationDate = table.Column<DateTime>(nullable: true),
                    OriginalFileLastModifiedDate = table.Column<DateTime>(nullable: true),
                    FileName = table.Column<string>(maxLength: 255, nullable: false),
                    OriginalFileName = table.Column<string>(maxLength: 255, nullable: false),
                    ParentDocumentId = table.Column<Guid>(nullable: true),
                    RootDocumentId = table.Column<Guid>(nullable: true),
                    OrderIndex = table.Column<int>(nullable: false),
                    HierarchyString = table.Column<string>(maxLength: 255, nullable: false),
                    IsDuplicate = table.Column<bool>(nullable: false),
                    IsDeduplicated = table.Column<bool>(nullable: true),
                    IsRemovedWithDeduplication = table.Column<bool>(nullable: true),
                    IsRemoved = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    // The self-referencing keys can be declared inside this CreateTable because
                    // their principal is the table being created, so no later AddForeignKey step
                    // is needed.
                    table.PrimaryKey("PK_DocumentRecord", x => x.Id);
                    // Restrict keeps a parent or root record from being deleted while it still has
                    // children, as the model configures.
                    table.ForeignKey(
                        name: "FK_DocumentRecord_DocumentRecord_ParentDocumentId",
                        column: x => x.ParentDocumentId,
                        principalSchema: "Dossiers",
                        principalTable: "DocumentRecord",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Because the root link also uses Restrict, every row naming a record as its
                    // root must be deleted or repointed before that record can be deleted.
                    table.ForeignKey(
                        name: "FK_DocumentRecord_DocumentRecord_RootDocumentId",
                        column: x => x.RootDocumentId,
                        principalSchema: "Dossiers",
                        principalTable: "DocumentRecord",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Supports the FK_Dossier_User_RemovedByUserId constraint added at the end of Up. Down
            // drops this index before dropping the column.
            migrationBuilder.CreateIndex(
                name: "IX_Dossier_RemovedByUserId",
                table: "Dossier",
                schema: "Dossiers",
                column: "RemovedByUserId");

            // Index for the Document-to-DocumentStats link. It is created before the constraint
            // that uses it.
            migrationBuilder.CreateIndex(
                name: "IX_Document_DocumentStatsId",
                table: "Document",
                schema: "Dossiers",
                column: "DocumentStatsId");

            // DossierStats gets one single-column index for each of its three foreign key columns:
            // tenant, creator and remover.
            migrationBuilder.CreateIndex(
                name: "IX_DossierStats_TenantId",
                table: "DossierStats",
                schema: "Dossiers",
                column: "TenantId");

            migrationBuilder.CreateIndex(
                name: "IX_DossierStats_CreatedByUserId",
                table: "DossierStats",
                schema: "Dossiers",
                column: "CreatedByUserId");

            migrationBuilder.CreateIndex(
                name: "IX_DossierStats_RemovedByUserId",
                table: "DossierStats",
                schema: "Dossiers",
                column: "RemovedByUserId");

            // DossierId is indexed even though it has no foreign key, so looking up all stats rows
            // of one dossier can use this index.
            migrationBuilder.CreateIndex(
                name: "IX_DocumentStats_DossierId",
                table: "DocumentStats",
                schema: "Dossiers",
                column: "DossierId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentStats_UploadedByUserId",
                table: "DocumentStats",
                schema: "Dossiers",
                column: "UploadedByUserId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentStats_ParentDocumentId",
                table: "DocumentStats",
                schema: "Dossiers",
                column: "ParentDocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentStats_RootDocumentId",
                table: "DocumentStats",
                schema: "Dossiers",
                column: "RootDocumentId");

            // Composite and not unique, so two rows with the same DossierId and DocumentHash can
            // both be stored. Column order matters: a filter on DossierId alone, such as dossier
            // 7, can seek on the leading column, while a filter on DocumentHash alone cannot.
            migrationBuilder.CreateIndex(
                name: "IX_DocumentRecord_DossierId_DocumentHash",
                table: "DocumentRecord",
                schema: "Dossiers",
                columns: new[] { "DossierId", "DocumentHash" });

            migrationBuilder.CreateIndex(
                name: "IX_DocumentRecord_ParentDocumentId",
                table: "DocumentRecord",
                schema: "Dossiers",
                column: "ParentDocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentRecord_RootDocumentId",
                table: "DocumentRecord",
                schema: "Dossiers",
                column: "RootDocumentId");

            // Comes after the AddColumn and CreateIndex steps because the column must already
            // exist. Restrict keeps a User from being deleted while any Dossier names that user as
            // remover.
            migrationBuilder.AddForeignKey(
                name: "FK_Dossier_User_RemovedByUserId",
                table: "Dossier",
                schema: "Dossiers",
                column: "RemovedByUserId",
                principalSchema: "Dossiers",
                principalTable: "User",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Must follow the DocumentStats CreateTable above, because the principal table has to
            // exist. It uses the builder's default delete action, and NULL values in
            // DocumentStatsId are not checked.
            migrationBuilder.AddForeignKey(
                name: "FK_Document_DocumentStats_DocumentStatsId",
                table: "Document",
                schema: "Dossiers",
                column: "DocumentStatsId",
                principalSchema: "Dossiers",
                principalTable: "DocumentStats",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder) {
            // Dropped first because DocumentStats cannot be dropped while a constraint on Document
            // still points into it.
            migrationBuilder.DropForeignKey(
                name: "FK_Document_DocumentStats_DocumentStatsId",
                table: "Document",
                schema: "Dossiers");

            // Removed before the RemovedByUserId column is dropped, since the column cannot go
            // while a constraint depends on it. The User table itself is untouched.
            migrationBuilder.DropForeignKey(
                name: "FK_Dossier_User_RemovedByUserId",
                table: "Dossier",
                schema: "Dossiers");

            // Dropping a table also drops its own indexes and outgoing keys, including
            // DocumentRecord's two self-references, so none of these are listed separately.
            migrationBuilder.DropTable(
                name: "DocumentRecord",
                schema: "Dossiers");

            // Can go now that no Document constraint refers to it. Its own keys into Document and
            // User disappear with it.
            migrationBuilder.DropTable(
                name: "DocumentStats",
                schema: "Dossiers");

            migrationBuilder.DropTable(
                name: "DossierStats",
                schema: "Dossiers");

            // Indexes on the surviving Dossier and Document tables remain after the table drops
            // and must be removed before their columns. On providers such as SQL Server, a column
            // covered by an index cannot be dropped.
            migrationBuilder.DropIndex(
                name: "IX_Dossier_RemovedByUserId",
                table: "Dossier",
                schema: "Dossiers");

            migrationBuilder.DropIndex(
                name: "IX_Document_DocumentStatsId",
                table: "Document",
                schema: "Dossiers");

            // Dossier rows lose their remover ids here, and any values stored since Up ran are
            // discarded.
            migrationBuilder.DropColumn(
                name: "RemovedByUserId",
                table: "Dossier",
                schema: "Dossiers");

            // Last step. The Document rows' links are discarded, and the DocumentStats rows they
            // pointed to were already dropped above.
            migrationBuilder.DropColumn(
                name: "DocumentStatsId",
                table: "Document",
                schema: "Dossiers");
        }
    }
}

using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Brateria.Dossiers.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class DossiersRecordAndStats : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder) {
            // Foreign keys go first: DocumentStats cannot be dropped while
            // Document.DocumentStatsId still references it, and the removed-by link must be
            // released before its column goes.
            migrationBuilder.DropForeignKey(
                name: "FK_Document_DocumentStats_DocumentStatsId",
                table: "Document",
                schema: "Dossiers");

            migrationBuilder.DropForeignKey(
                name: "FK_Dossier_User_RemovedByUserId",
                table: "Dossier",
                schema: "Dossiers");

            // Tables are dropped only after the constraints pointing into DocumentStats are gone.
            migrationBuilder.DropTable(
                name: "DocumentRecord",
                schema: "Dossiers");

            migrationBuilder.DropTable(
                name: "DocumentStats",
                schema: "Dossiers");

            migrationBuilder.DropTable(
                name: "DossierStats",
                schema: "Dossiers");

            // Each index is dropped before its column is removed.
            migrationBuilder.DropIndex(
                name: "IX_Dossier_RemovedByUserId",
                table: "Dossier",
                schema: "Dossiers");

            migrationBuilder.DropIndex(
                name: "IX_Document_DocumentStatsId",
                table: "Document",
                schema: "Dossiers");

            // Dropping these columns discards any removed-by and statistics links already stored.
            migrationBuilder.DropColumn(
                name: "RemovedByUserId",
                table: "Dossier",
                schema: "Dossiers");

            migrationBuilder.DropColumn(
                name: "DocumentStatsId",
                table: "Document",
                schema: "Dossiers");
        }
    }
}

/*
 * Turns the many-to-many link between groups and virtual tenants into one tenant per group row,
 * and describes the model EF Core expects once that change is applied. Up drops the old name index
 * and adds ExternalId and VirtualTenantId columns. It then splits each group into one row per
 * linked tenant with raw SQL, drops the link table, and creates the new unique index and foreign
 * key. The data step must run while the link table still exists and before those constraints are
 * created. Down undoes the schema steps in reverse order, and BuildTargetModel records the full
 * model as it stands after Up.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Brateria.Users.Context;

#nullable disable

namespace Brateria.Users.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(UsersDbContext))]
    [Migration("20250225094109_Users.GroupsUpdate")]
    public class UsersGroupsUpdate : Migration
    {
        /// <summary>
        /// Each step sets up the data for the next one. The old index goes first, the columns exist
        /// before the SQL fills them, the link table is read before it is dropped, and constraints
        /// come only after the data already satisfies them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This index must go before the SQL step, because the copies it inserts keep their
            // source group's IdpTenantId and Name, and this unique index would reject them.
            migrationBuilder.DropIndex(
                name: "IX_Group_IdpTenantId_Name",
                table: "Group",
                schema: "Users");

            // Existing rows are filled with the all-zero GUID because the column is NOT NULL. The
            // data copy below gives existing groups distinct (VirtualTenantId, ExternalId) pairs
            // before the unique index is created.
            migrationBuilder.AddColumn<Guid>(
                name: "ExternalId",
                table: "Group",
                type: "uniqueidentifier",
                nullable: false,
                schema: "Users",
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            migrationBuilder.AddColumn<Guid>(
                name: "VirtualTenantId",
                table: "Group",
                type: "uniqueidentifier",
                nullable: false,
                schema: "Users",
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // Each group-to-tenant link becomes a group row: the first link fills the existing row,
            // further links get a copy. ExternalId is the original group Id. Groups without any
            // tenant cannot satisfy the foreign key and are removed.
            migrationBuilder.Sql(@"
WITH Links AS (
    SELECT [GroupsId], [VirtualTenantsId],
        ROW_NUMBER() OVER (PARTITION BY [GroupsId] ORDER BY [VirtualTenantsId]) AS [Rn]
    FROM [Users].[X_Group_VirtualTenant])
INSERT INTO [Users].[Group] ([Id], [ExternalId], [IdpTenantId], [IsTenantAdministrator], [IsTenantCoordinator], [IsTenantHandler], [Name], [VirtualTenantId])
SELECT NEWID(), g.[Id], g.[IdpTenantId], g.[IsTenantAdministrator], g.[IsTenantCoordinator], g.[IsTenantHandler], g.[Name], l.[VirtualTenantsId]
FROM [Users].[Group] g INNER JOIN Links l ON l.[GroupsId] = g.[Id]
WHERE l.[Rn] > 1;

WITH Links AS (
    SELECT [GroupsId], [VirtualTenantsId],
        ROW_NUMBER() OVER (PARTITION BY [GroupsId] ORDER BY [VirtualTenantsId]) AS [Rn]
    FROM [Users].[X_Group_VirtualTenant])
UPDATE g SET g.[VirtualTenantId] = l.[VirtualTenantsId], g.[ExternalId] = g.[Id]
FROM [Users].[Group] g INNER JOIN Links l ON l.[GroupsId] = g.[Id]
WHERE l.[Rn] = 1;

DELETE FROM [Users].[Group]
WHERE [VirtualTenantId] NOT IN (SELECT [Id] FROM [Users].[VirtualTenant]);");

            // The link table is dropped once its pairs have been copied into VirtualTenantId.
            migrationBuilder.DropTable(
                name: "X_Group_VirtualTenant",
                schema: "Users");

            // Built after the data copy, so every row holds one link's (VirtualTenantsId,
            // GroupsId) pair, and the link table's primary key already made those pairs unique.
            // For example, group G linked to tenants T1 and T2 becomes two rows, (T1, G) and (T2,
            // G). The tenant that sorts first in ROW_NUMBER's ORDER BY keeps G's original row and
            // Id, and the other row gets a NEWID() key.
            migrationBuilder.CreateIndex(
                name: "IX_Group_VirtualTenantId_ExternalId",
                table: "Group",
                columns: new[] { "VirtualTenantId", "ExternalId" },
                schema: "Users",
                unique: true);

            // Added last, after the DELETE in the SQL step has removed rows whose VirtualTenantId
            // matches no tenant; otherwise creating the constraint would fail on those rows.
            // NoAction means the database refuses to delete a tenant that still has groups; the
            // model below pairs this with ClientCascade.
            migrationBuilder.AddForeignKey(
                name: "FK_Group_VirtualTenant_VirtualTenantId",
                table: "Group",
                column: "VirtualTenantId",
                schema: "Users",
                principalSchema: "Users",
                principalTable: "VirtualTenant",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        /// <summary>
        /// Reverses Up's schema changes only, in the opposite order, and runs no SQL that moves
        /// data between the group rows and the recreated link table.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key and the index are dropped before the columns they cover, because SQL
            // Server will not drop a column that a constraint or index still uses.
            migrationBuilder.DropForeignKey(
                name: "FK_Group_VirtualTenant_VirtualTenantId",
                table: "Group",
                schema: "Users");

            migrationBuilder.DropIndex(
                name: "IX_Group_VirtualTenantId_ExternalId",
                table: "Group",
                schema: "Users");

            migrationBuilder.DropColumn(
                name: "ExternalId",
                table: "Group",
                schema: "Users");

            migrationBuilder.DropColumn(
                name: "VirtualTenantId",
                table: "Group",
                schema: "Users");

            migrationBuilder.CreateTable(
                name: "X_Group_VirtualTenant",
                schema: "Users",
                columns: table => new
                {
                    GroupsId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    VirtualTenantsId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets a group be linked to a given tenant at most once.
                    table.PrimaryKey("PK_X_Group_VirtualTenant", x => new { x.GroupsId, x.VirtualTenantsId });
                    // Deleting a group removes its links in the database. Deleting a virtual
                    // tenant that still has links is refused by the Restrict key below.
                    table.ForeignKey(
                        name: "FK_X_Group_VirtualTenant_Group_GroupsId",
                        column: x => x.GroupsId,
                        principalSchema: "Users",
                        principalTable: "Group",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_X_Group_VirtualTenant_VirtualTenant_VirtualTenantsId",
                        column: x => x.VirtualTenantsId,
                        principalSchema: "Users",
                        principalTable: "VirtualTenant",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Group_IdpTenantId_Name",
                table: "Group",
                columns: new[] { "IdpTenantId", "Name" },
                schema: "Users",
                unique: true);

            // Indexes the tenant column on its own, since the composite primary key leads with
            // GroupsId and does not serve lookups by tenant alone.
            migrationBuilder.CreateIndex(
                name: "IX_X_Group_VirtualTenant_VirtualTenantsId",
                table: "X_Group_VirtualTenant",
                column: "VirtualTenantsId",
                schema: "Users");
        }

        /// <summary>
        /// The model after Up, read by EF Core as this migration's target model. It issues no
        /// database commands itself.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // 128 is SQL Server's identifier length limit, which EF Core applies when it builds
            // constraint and index names.
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.2")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // This only affects integer keys set for generation, and every entity below is keyed
            // by a Guid.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("Brateria.Users.DbModel.Group", b =>
            {
                // ValueGeneratedOnAdd with no database default means EF Core assigns the Guid when
                // it inserts a row. The raw SQL in Up bypasses EF Core, so it supplies NEWID()
                // itself.
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uniqueidentifier");

                // Holds the Id of the group that a row was split from in Up, so rows sharing an
                // ExternalId across tenants trace back to one earlier group.
                b.Property<Guid>("ExternalId")
                    .HasColumnType("uniqueidentifier");

                b.Property<Guid>("IdpTenantId")
                    .HasColumnType("uniqueidentifier");

                b.Property<bool>("IsTenantAdministrator")
                    .HasColumnType("bit");

                b.Property<bool>("IsTenantCoordinator")
                    .HasColumnType("bit");

                b.Property<bool>("IsTenantHandler")
                    .HasColumnType("bit");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(255)
                    .HasColumnType("nvarchar(255)");

                b.Property<Guid>("VirtualTenantId")
                    .HasColumnType("uniqueidentifier");

                b.HasKey("Id");

                // Replaces the old (IdpTenantId, Name) uniqueness. Names may now repeat, but each
                // ExternalId appears at most once per virtual tenant.
                b.HasIndex("VirtualTenantId", "ExternalId")
                    .IsUnique();

                b.ToTable("Group", "Users");
            });

            modelBuilder.Entity("Brateria.Users.DbModel.IdPTenant", b =>
            {
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uniqueidentifier");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(255)
                    .HasColumnType("nvarchar(255)");

                b.Property<Guid>("TenantId")
                    .HasColumnType("uniqueidentifier");

                b.HasKey("Id");

                b.ToTable("IdPTenant", "Users");
            });

            modelBuilder.Entity("Brateria.Users.DbModel.IdPUser", b =>
            {
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uniqueidentifier");

                b.Property<Guid>("IdPTenantId")
                    .HasColumnType("uniqueidentifier");

                b.Property<bool>("IsGlobalAdmin")
                    .HasColumnType("bit");

                b.Property<bool>("IsIdpTenantAdmin")
                    .HasColumnType("bit");

                b.Property<string>("UserName")
                    .IsRequired()
                    .HasMaxLength(255)
                    .HasColumnType("nvarchar(255)");

                b.Property<string>("UserUniqueIdentifier")
                    .IsRequired()
                    .HasMaxLength(255)
                    .HasColumnType("nvarchar(255)");

                b.HasKey("Id");

                // Within one IdP tenant, each UserUniqueIdentifier maps to a single IdP user.
                b.HasIndex("IdPTenantId", "UserUniqueIdentifier")
                    .IsUnique();

                b.ToTable("IdPUser", "Users");
            });

            modelBuilder.Entity("Brateria.Users.DbModel.User", b =>
            {
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uniqueidentifier");

                b.Property<Guid>("IdPUserId")
                    .HasColumnType("uniqueidentifier");

                b.Property<bool>("IsActive")
                    .HasColumnType("bit");

                b.Property<bool>("IsCurrentUserForLoginAccount")
                    .HasColumnType("bit");

                b.Property<bool>("IsTenantAdministrator")
                    .HasColumnType("bit");

                b.Property<bool>("IsTenantCoordinator")
                    .HasColumnType("bit");

                b.Property<bool>("IsTenantHandler")
                    .HasColumnType("bit");

                b.Property<Guid>("VirtualTenantId")
                    .HasColumnType("uniqueidentifier");

                b.HasKey("Id");

                // This separate index serves lookups along the VirtualTenant foreign key, because
                // the unique composite index below leads with IdPUserId.
                b.HasIndex("VirtualTenantId");

                b.HasIndex("IdPUserId", "VirtualTenantId")
                    .IsUnique();

                b.ToTable("User", "Users");
            });

            modelBuilder.Entity("Brateria.Users.DbModel.VirtualTenant", b =>
            {
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uniqueidentifier");

                b.Property<Guid>("IdPTenantId")
                    .HasColumnType("uniqueidentifier");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(255)
                    .HasColumnType("nvarchar(255)");

                b.HasKey("Id");

                b.ToTable("VirtualTenant", "Users");
            });

            modelBuilder.Entity("Brateria.Users.DbModel.Group", b =>
            {
                // With ClientCascade, EF Core deletes the tracked groups of a tenant being
                // deleted, while the database constraint does not cascade. This matches the
                // NoAction key created in Up.
                b.HasOne("Brateria.Users.DbModel.VirtualTenant", "VirtualTenant")
                    .WithMany("Groups")
                    .HasForeignKey("VirtualTenantId")
                    .OnDelete(DeleteBehavior.ClientCascade)
                    .IsRequired();

                b.Navigation("VirtualTenant");
            });

            modelBuilder.Entity("Brateria.Users.DbModel.IdPUser", b =>
            {
                // WithMany() takes no name because IdPTenant has no collection of IdP users; only
                // IdPUser navigates to its tenant.
                b.HasOne("Brateria.Users.DbModel.IdPTenant", "IdPTenant")
                    .WithMany()
                    .HasForeignKey("IdPTenantId")
                    .OnDelete(DeleteBehavior.ClientCascade)
                    .IsRequired();

                b.Navigation("IdPTenant");
            });

            modelBuilder.Entity("Brateria.Users.DbModel.User", b =>
            {
                // Both of User's required keys use ClientCascade, so removing an IdP user or a
                // virtual tenant through EF Core also removes the tracked User rows that point to
                // it.
                b.HasOne("Brateria.Users.DbModel.IdPUser", "IdPUser")
                    .WithMany("Users")
                    .HasForeignKey("IdPUserId")
                    .OnDelete(DeleteBehavior.ClientCascade)
                    .IsRequired();

                b.HasOne("Brateria.Users.DbModel.VirtualTenant", "VirtualTenant")
                    .WithMany("Users")
                    .HasForeignKey("VirtualTenantId")
                    .OnDelete(DeleteBehavior.ClientCascade)
                    .IsRequired();

                b.Navigation("IdPUser");

                b.Navigation("VirtualTenant");
            });

            // These are the inverse collections for the relationships above. Their names must
            // match the WithMany arguments, or EF Core would treat them as separate relationships.
            modelBuilder.Entity("Brateria.Users.DbModel.IdPUser", b =>
            {
                b.Navigation("Users");
            });

            modelBuilder.Entity("Brateria.Users.DbModel.VirtualTenant", b =>
            {
                b.Navigation("Groups");

                b.Navigation("Users");
            });
        }
    }
}

using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Brateria.Users.Migrations
{
    /// <inheritdoc />
    public partial class UsersInitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.EnsureSchema(
                name: "Users");

            migrationBuilder.CreateTable(
                name: "IdPTenant",
                schema: "Users",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    TenantId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IdPTenant", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "VirtualTenant",
                schema: "Users",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    IdPTenantId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    Deduplicate = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VirtualTenant", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "IdPUser",
                schema: "Users",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    IdPTenantId = table.Column<Guid>(type: "uuid", nullable: false),
                    UserName = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    UserUniqueIdentifier = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    IsGlobalAdmin = table.Column<bool>(type: "boolean", nullable: false),
                    IsIdpTenantAdmin = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IdPUser", x => x.Id);
                    table.ForeignKey(
                        name: "FK_IdPUser_IdPTenant_IdPTenantId",
                        column: x => x.IdPTenantId,
                        principalSchema: "Users",
                        principalTable: "IdPTenant",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "Group",
                schema: "Users",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    ExternalId = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    IdpTenantId = table.Column<Guid>(type: "uuid", nullable: false),
                    VirtualTenantId = table.Column<Guid>(type: "uuid", nullable: false),
                    IsTenantAdministrator = table.Column<bool>(type: "boolean", nullable: false),
                    IsTenantCoordinator = table.Column<bool>(type: "boolean", nullable: false),
                    IsTenantHandler = table.Column<bool>(type: "boolean", nullable: false),
                    IsReadOnly = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Group", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Group_VirtualTenant_VirtualTenantId",
                        column: x => x.VirtualTenantId,
                        principalSchema: "Users",
                        principalTable: "VirtualTenant",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "User",
                schema: "Users",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    IdPUserId = table.Column<Guid>(type: "uuid", nullable: false),
                    VirtualTenantId = table.Column<Guid>(type: "uuid", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    IsCurrentUserForLoginAccount = table.Column<bool>(type: "boolean", nullable: false),
                    IsTenantAdministrator = table.Column<bool>(type: "boolean", nullable: false),
                    IsTenantCoordinator = table.Column<bool>(type: "boolean", nullable: false),
                    IsTenantHandler = table.Column<bool>(type: "boolean", nullable: false),
                    IsReadOnly = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_User", x => x.Id);
                    table.ForeignKey(
                        name: "FK_User_IdPUser_IdPUserId",
                        column: x => x.IdPUserId,
                        principalSchema: "Users",
                        principalTable: "IdPUser",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_User_VirtualTenant_VirtualTenantId",
                        column: x => x.VirtualTenantId,
                        principalSchema: "Users",
                        principalTable: "VirtualTenant",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "X_IdPUser_Group",
                schema: "Users",
                columns: table => new
                {
                    GroupsId = table.Column<Guid>(type: "uuid", nullable: false),
                    IdPUsersId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_X_IdPUser_Group", x => new { x.GroupsId, x.IdPUsersId });
                    table.ForeignKey(
                        name: "FK_X_IdPUser_Group_Group_GroupsId",
                        column: x => x.GroupsId,
                        principalSchema: "Users",
                        principalTable: "Group",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_X_IdPUser_Group_IdPUser_IdPUsersId",
                        column: x => x.IdPUsersId,
                        principalSchema: "Users",
                        principalTable: "IdPUser",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "Notification",
                schema: "Users",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    Message = table.Column<string>(type: "text", nullable: false),
                    NotificationType = table.Column<int>(type: "integer", nullable: false),
                    TimeStamp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    IsRead = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Notification", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Notification_User_UserId",
                        column: x => x.UserId,
                        principalSchema: "Users",
                        principalTable: "User",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateIndex(
                name: "IX_Group_VirtualTenantId_ExternalId",
                schema: "Users",
                table: "Group",
                columns: new[] { "VirtualTenantId", "ExternalId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_IdPUser_IdPTenantId_UserUniqueIdentifier",
                schema: "Users",
                table: "IdPUser",
                columns: new[] { "IdPTenantId", "UserUniqueIdentifier" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Notification_UserId",
                schema: "Users",
                table: "Notification",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_User_IdPUserId_VirtualTenantId",
                schema: "Users",
                table: "User",
                columns: new[] { "IdPUserId", "VirtualTenantId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_User_VirtualTenantId",
                schema: "Users",
                table: "User",
                column: "VirtualTenantId");

            migrationBuilder.CreateIndex(
                name: "IX_X_IdPUser_Group_IdPUsersId",
                schema: "Users",
                table: "X_IdPUser_Group",
                column: "IdPUsersId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Notification",
                schema: "Users");

            migrationBuilder.DropTable(
                name: "X_IdPUser_Group",
                schema: "Users");

            migrationBuilder.DropTable(
                name: "User",
                schema: "Users");

            migrationBuilder.DropTable(
                name: "Group",
                schema: "Users");

            migrationBuilder.DropTable(
                name: "IdPUser",
                schema: "Users");

            migrationBuilder.DropTable(
                name: "VirtualTenant",
                schema: "Users");

            migrationBuilder.DropTable(
                name: "IdPTenant",
                schema: "Users");
        }
    }
}

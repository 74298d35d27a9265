-- Schema "Users" for PostgreSQL: the EF migration UsersInitialCreate of Brateria.Users (025), as the idempotent
-- script EF's migrator generates from it (IMigrator.GenerateScript); regenerate it when a migration is added.
CREATE TABLE IF NOT EXISTS "__EFMigrationsHistory" (
    "MigrationId" character varying(150) NOT NULL,
    "ProductVersion" character varying(32) NOT NULL,
    CONSTRAINT "PK___EFMigrationsHistory" PRIMARY KEY ("MigrationId")
);

START TRANSACTION;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
        IF NOT EXISTS(SELECT 1 FROM pg_namespace WHERE nspname = 'Users') THEN
            CREATE SCHEMA "Users";
        END IF;
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE TABLE "Users"."IdPTenant" (
        "Id" uuid NOT NULL,
        "Name" character varying(255) NOT NULL,
        "TenantId" uuid NOT NULL,
        CONSTRAINT "PK_IdPTenant" PRIMARY KEY ("Id")
    );
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE TABLE "Users"."VirtualTenant" (
        "Id" uuid NOT NULL,
        "IdPTenantId" uuid NOT NULL,
        "Name" character varying(255) NOT NULL,
        "Deduplicate" boolean NOT NULL,
        CONSTRAINT "PK_VirtualTenant" PRIMARY KEY ("Id")
    );
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE TABLE "Users"."IdPUser" (
        "Id" uuid NOT NULL,
        "IdPTenantId" uuid NOT NULL,
        "UserName" character varying(255) NOT NULL,
        "UserUniqueIdentifier" character varying(255) NOT NULL,
        "IsGlobalAdmin" boolean NOT NULL,
        "IsIdpTenantAdmin" boolean NOT NULL,
        CONSTRAINT "PK_IdPUser" PRIMARY KEY ("Id"),
        CONSTRAINT "FK_IdPUser_IdPTenant_IdPTenantId" FOREIGN KEY ("IdPTenantId") REFERENCES "Users"."IdPTenant" ("Id")
    );
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE TABLE "Users"."Group" (
        "Id" uuid NOT NULL,
        "Name" character varying(255) NOT NULL,
        "ExternalId" character varying(255) NOT NULL,
        "IdpTenantId" uuid NOT NULL,
        "VirtualTenantId" uuid NOT NULL,
        "IsTenantAdministrator" boolean NOT NULL,
        "IsTenantCoordinator" boolean NOT NULL,
        "IsTenantHandler" boolean NOT NULL,
        "IsReadOnly" boolean NOT NULL,
        CONSTRAINT "PK_Group" PRIMARY KEY ("Id"),
        CONSTRAINT "FK_Group_VirtualTenant_VirtualTenantId" FOREIGN KEY ("VirtualTenantId") REFERENCES "Users"."VirtualTenant" ("Id")
    );
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE TABLE "Users"."User" (
        "Id" uuid NOT NULL,
        "IdPUserId" uuid NOT NULL,
        "VirtualTenantId" uuid NOT NULL,
        "IsActive" boolean NOT NULL,
        "IsCurrentUserForLoginAccount" boolean NOT NULL,
        "IsTenantAdministrator" boolean NOT NULL,
        "IsTenantCoordinator" boolean NOT NULL,
        "IsTenantHandler" boolean NOT NULL,
        "IsReadOnly" boolean NOT NULL,
        CONSTRAINT "PK_User" PRIMARY KEY ("Id"),
        CONSTRAINT "FK_User_IdPUser_IdPUserId" FOREIGN KEY ("IdPUserId") REFERENCES "Users"."IdPUser" ("Id"),
        CONSTRAINT "FK_User_VirtualTenant_VirtualTenantId" FOREIGN KEY ("VirtualTenantId") REFERENCES "Users"."VirtualTenant" ("Id")
    );
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE TABLE "Users"."X_IdPUser_Group" (
        "GroupsId" uuid NOT NULL,
        "IdPUsersId" uuid NOT NULL,
        CONSTRAINT "PK_X_IdPUser_Group" PRIMARY KEY ("GroupsId", "IdPUsersId"),
        CONSTRAINT "FK_X_IdPUser_Group_Group_GroupsId" FOREIGN KEY ("GroupsId") REFERENCES "Users"."Group" ("Id") ON DELETE CASCADE,
        CONSTRAINT "FK_X_IdPUser_Group_IdPUser_IdPUsersId" FOREIGN KEY ("IdPUsersId") REFERENCES "Users"."IdPUser" ("Id") ON DELETE CASCADE
    );
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE TABLE "Users"."Notification" (
        "Id" uuid NOT NULL,
        "UserId" uuid NOT NULL,
        "Message" text NOT NULL,
        "NotificationType" integer NOT NULL,
        "TimeStamp" timestamp with time zone NOT NULL,
        "IsRead" boolean NOT NULL,
        CONSTRAINT "PK_Notification" PRIMARY KEY ("Id"),
        CONSTRAINT "FK_Notification_User_UserId" FOREIGN KEY ("UserId") REFERENCES "Users"."User" ("Id")
    );
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE UNIQUE INDEX "IX_Group_VirtualTenantId_ExternalId" ON "Users"."Group" ("VirtualTenantId", "ExternalId");
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE UNIQUE INDEX "IX_IdPUser_IdPTenantId_UserUniqueIdentifier" ON "Users"."IdPUser" ("IdPTenantId", "UserUniqueIdentifier");
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE INDEX "IX_Notification_UserId" ON "Users"."Notification" ("UserId");
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE UNIQUE INDEX "IX_User_IdPUserId_VirtualTenantId" ON "Users"."User" ("IdPUserId", "VirtualTenantId");
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE INDEX "IX_User_VirtualTenantId" ON "Users"."User" ("VirtualTenantId");
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    CREATE INDEX "IX_X_IdPUser_Group_IdPUsersId" ON "Users"."X_IdPUser_Group" ("IdPUsersId");
    END IF;
END $EF$;

DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = '20261214020413_UsersInitialCreate') THEN
    INSERT INTO "__EFMigrationsHistory" ("MigrationId", "ProductVersion")
    VALUES ('20261214020413_UsersInitialCreate', '10.0.15');
    END IF;
END $EF$;
COMMIT;


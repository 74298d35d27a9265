-- Schema of UsersDbContext for PostgreSQL, made from its model (Database.GenerateCreateScript with Npgsql).
DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM pg_namespace WHERE nspname = 'Users') THEN
        CREATE SCHEMA "Users";
    END IF;
END $EF$;


CREATE TABLE "Users"."IdPTenant" (
    "Id" uuid NOT NULL,
    "Name" character varying(255) NOT NULL,
    "TenantId" uuid NOT NULL,
    CONSTRAINT "PK_IdPTenant" PRIMARY KEY ("Id")
);


CREATE TABLE "Users"."VirtualTenant" (
    "Id" uuid NOT NULL,
    "IdPTenantId" uuid NOT NULL,
    "Name" character varying(255) NOT NULL,
    "Deduplicate" boolean NOT NULL,
    CONSTRAINT "PK_VirtualTenant" PRIMARY KEY ("Id")
);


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


CREATE TABLE "Users"."X_IdPUser_Group" (
    "GroupsId" uuid NOT NULL,
    "IdPUsersId" uuid NOT NULL,
    CONSTRAINT "PK_X_IdPUser_Group" PRIMARY KEY ("GroupsId", "IdPUsersId"),
    CONSTRAINT "FK_X_IdPUser_Group_Group_GroupsId" FOREIGN KEY ("GroupsId") REFERENCES "Users"."Group" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_X_IdPUser_Group_IdPUser_IdPUsersId" FOREIGN KEY ("IdPUsersId") REFERENCES "Users"."IdPUser" ("Id") ON DELETE CASCADE
);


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


CREATE UNIQUE INDEX "IX_Group_VirtualTenantId_ExternalId" ON "Users"."Group" ("VirtualTenantId", "ExternalId");


CREATE UNIQUE INDEX "IX_IdPUser_IdPTenantId_UserUniqueIdentifier" ON "Users"."IdPUser" ("IdPTenantId", "UserUniqueIdentifier");


CREATE INDEX "IX_Notification_UserId" ON "Users"."Notification" ("UserId");


CREATE UNIQUE INDEX "IX_User_IdPUserId_VirtualTenantId" ON "Users"."User" ("IdPUserId", "VirtualTenantId");


CREATE INDEX "IX_User_VirtualTenantId" ON "Users"."User" ("VirtualTenantId");


CREATE INDEX "IX_X_IdPUser_Group_IdPUsersId" ON "Users"."X_IdPUser_Group" ("IdPUsersId");



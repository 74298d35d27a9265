-- Schema of AskReplyDbContext for PostgreSQL, made from its model (Database.GenerateCreateScript with Npgsql).
DO $EF$
BEGIN
    IF NOT EXISTS(SELECT 1 FROM pg_namespace WHERE nspname = 'AskReply') THEN
        CREATE SCHEMA "AskReply";
    END IF;
END $EF$;


CREATE TABLE "AskReply"."SearchQuery" (
    "Id" uuid NOT NULL,
    "Query" text NOT NULL,
    "DossierId" integer NOT NULL,
    "UserId" uuid NOT NULL,
    "State" integer NOT NULL,
    "ScrollId" text,
    "CreatedOn" timestamp with time zone NOT NULL,
    "CompletedOn" timestamp with time zone,
    "JsonData" text,
    CONSTRAINT "PK_SearchQuery" PRIMARY KEY ("Id")
);


CREATE TABLE "AskReply"."ActionPayload" (
    "Id" uuid NOT NULL,
    "Version" text NOT NULL,
    "Type" integer NOT NULL,
    "SearchQueryId" uuid NOT NULL,
    "Phase" integer NOT NULL,
    CONSTRAINT "PK_ActionPayload" PRIMARY KEY ("Id"),
    CONSTRAINT "FK_ActionPayload_SearchQuery_SearchQueryId" FOREIGN KEY ("SearchQueryId") REFERENCES "AskReply"."SearchQuery" ("Id") ON DELETE CASCADE
);


CREATE TABLE "AskReply"."SearchResult" (
    "Id" uuid NOT NULL,
    "DossierDocumentId" uuid NOT NULL,
    "ElasticDocumentId" uuid NOT NULL,
    "SearchQueryId" uuid NOT NULL,
    "DossierId" integer NOT NULL,
    CONSTRAINT "PK_SearchResult" PRIMARY KEY ("Id"),
    CONSTRAINT "FK_SearchResult_SearchQuery_SearchQueryId" FOREIGN KEY ("SearchQueryId") REFERENCES "AskReply"."SearchQuery" ("Id") ON DELETE CASCADE
);


CREATE INDEX "IX_ActionPayload_SearchQueryId" ON "AskReply"."ActionPayload" ("SearchQueryId");


CREATE INDEX "IX_SearchResult_SearchQueryId" ON "AskReply"."SearchResult" ("SearchQueryId");

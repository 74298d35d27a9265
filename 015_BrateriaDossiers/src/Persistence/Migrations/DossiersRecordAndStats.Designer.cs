using Brateria.Dossiers.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Brateria.Dossiers.Persistence.Migrations
{
    [DbContext(typeof(DossiersDbContext))]
    [Migration("20260204135014_Dossiers.RecordAndStats")]
    public partial class DossiersRecordAndStats : Migration
    {
    }
}

/*
 * Adds a nullable TEXT column KekJson to EcuLocationAssignment and drops it on rollback; the
 * paired partial class holds the model snapshot that already includes KekJson.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ReceivedKeyProcessorApp.Infrastructure.Data;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(KeyContext))]
    [Migration("20261109011959_EcuAssignmentKek")]
    public partial class EcuAssignmentKek : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows take null and need no default or backfill.
            migrationBuilder.AddColumn<string>(
                name: "KekJson",
                table: "EcuLocationAssignment",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any KekJson values already stored.
            migrationBuilder.DropColumn(
                name: "KekJson",
                table: "EcuLocationAssignment");
        }
    }
}

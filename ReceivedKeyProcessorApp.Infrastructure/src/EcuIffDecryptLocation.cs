/*
 * Adds a nullable integer DecryptLocation column to EcuLocationAssignment on upgrade and removes
 * it on downgrade.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    public partial class EcuIffDecryptLocation : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows need no default and stay null until set.
            migrationBuilder.AddColumn<int>(
                name: "DecryptLocation",
                table: "EcuLocationAssignment",
                type: "INTEGER",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored values are lost on rollback.
            migrationBuilder.DropColumn(
                name: "DecryptLocation",
                table: "EcuLocationAssignment");
        }
    }
}

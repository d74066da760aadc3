/*
 * Migration that replaces the SegmentId column of EcuLocationAssignment with a nullable TEXT
 * column named KeyJson, and restores SegmentId when rolled back.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class EcuAssignmentKeySelection : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored SegmentId value, so Down cannot bring
            // those values back.
            migrationBuilder.DropColumn(
                name: "SegmentId",
                table: "EcuLocationAssignment");

            // Nullable, so existing rows receive null here rather than needing a default value.
            migrationBuilder.AddColumn<string>(
                name: "KeyJson",
                table: "EcuLocationAssignment",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any KeyJson content stored since Up ran is lost on rollback.
            migrationBuilder.DropColumn(
                name: "KeyJson",
                table: "EcuLocationAssignment");

            // Re-added as nullable, so every existing row comes back with a null SegmentId.
            migrationBuilder.AddColumn<int>(
                name: "SegmentId",
                table: "EcuLocationAssignment",
                type: "INTEGER",
                nullable: true);
        }
    }
}

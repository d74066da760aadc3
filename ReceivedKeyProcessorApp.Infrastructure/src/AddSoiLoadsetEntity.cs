/*
 * Creates the SoiLoadset table in the SQLite schema and drops it on rollback, so Up and Down are
 * exact inverses; the columns here must match the SoiLoadset entry in the model snapshot.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddSoiLoadsetEntity : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Name is capped at 32 characters and Data is a required blob; the DateTime columns
            // are stored as TEXT and have no database default, so their values come from the
            // application.
            migrationBuilder.CreateTable(
                name: "SoiLoadset",
                columns: table => new
                {
                    SoiLoadsetId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Data = table.Column<byte[]>(type: "BLOB", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The Sqlite:Autoincrement annotation on this key keeps SQLite from reusing
                    // the ids of deleted rows.
                    table.PrimaryKey("PK_SoiLoadset", x => x.SoiLoadsetId);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This discards all stored loadset rows; no other table has a foreign key to
            // SoiLoadset, so nothing blocks the drop.
            migrationBuilder.DropTable(
                name: "SoiLoadset");
        }
    }
}

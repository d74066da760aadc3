/*
 * Creates the SoiMwod table on upgrade and drops it on rollback, with columns matching the
 * SoiMwodEntity shape in the paired designer model.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddSoiMwodEntity : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite does not enforce TEXT lengths, so the 32 and 256 limits are not checked by
            // the database; CreatedAt and UpdatedAt have no datetime('now') default, so inserts
            // store whatever the entity holds.
            migrationBuilder.CreateTable(
                name: "SoiMwod",
                columns: table => new
                {
                    SoiMwodId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    RowIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    DayOfMonth = table.Column<int>(type: "INTEGER", nullable: false),
                    SourceText = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    SegmentsJson = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // There is only a key, with no index or foreign key, so Name may repeat.
                    table.PrimaryKey("PK_SoiMwod", x => x.SoiMwodId);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No other table references SoiMwod, so it drops alone, taking every row with it.
            migrationBuilder.DropTable(
                name: "SoiMwod");
        }
    }
}

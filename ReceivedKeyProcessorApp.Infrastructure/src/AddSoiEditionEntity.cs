/*
 * Adds a SoiEdition table to the SQLite schema and removes it again on rollback. Up creates nine
 * non-null columns under an autoincrementing integer key, and the companion model snapshot
 * describes the same shape.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddSoiEditionEntity : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // None of these columns has a default value, so every insert must supply CreatedAt and
            // UpdatedAt itself, unlike tables that use datetime('now').
            migrationBuilder.CreateTable(
                name: "SoiEdition",
                columns: table => new
                {
                    SoiEditionId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Edition = table.Column<string>(type: "TEXT", maxLength: 2, nullable: false),
                    TpStart = table.Column<int>(type: "INTEGER", nullable: false),
                    TpEnd = table.Column<int>(type: "INTEGER", nullable: false),
                    Classification = table.Column<int>(type: "INTEGER", nullable: false),
                    Data = table.Column<byte[]>(type: "BLOB", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key is the only constraint, so Classification is a plain integer
                    // with no foreign key to the Classifications table.
                    table.PrimaryKey("PK_SoiEdition", x => x.SoiEditionId);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards every stored row, including the Data blobs.
            migrationBuilder.DropTable(
                name: "SoiEdition");
        }
    }
}

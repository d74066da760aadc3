/*
 * Adds three SQLite tables for SOI data: EP share groups, frequency resources and hopset
 * definitions. Up creates them and Down drops them, so rolling back deletes every stored row. The
 * cross-reference columns are plain integers with no foreign-key constraints. The database
 * therefore neither checks those links nor cascades deletes through them. CreatedAt and UpdatedAt
 * get no database default here, unlike the ECU tables, so the application has to supply them.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddSoiHopsetEntities : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // HopsetDefinitionId is nullable and unconstrained, so a group can exist without a
            // hopset or keep an id whose row is gone. The Sqlite:Autoincrement annotation makes
            // SQLite never reuse an id after a delete.
            migrationBuilder.CreateTable(
                name: "SoiEpShareGroup",
                columns: table => new
                {
                    EpShareGroupId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EpId = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    HopsetDefinitionId = table.Column<int>(type: "INTEGER", nullable: true),
                    TskName = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    NetType = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // EpShareGroupId is the only key; no unique index stops two groups from
                    // sharing a Name or EpId.
                    table.PrimaryKey("PK_SoiEpShareGroup", x => x.EpShareGroupId);
                });

            // SQLite does not enforce TEXT lengths, so the 65536 limit on SourceText exists only
            // in the EF model. ChannelCount is stored beside ChannelsJson, and nothing in the
            // schema keeps the two consistent.
            migrationBuilder.CreateTable(
                name: "SoiFrequencyResource",
                columns: table => new
                {
                    FrequencyResourceId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    SourceText = table.Column<string>(type: "TEXT", maxLength: 65536, nullable: false),
                    ChannelsJson = table.Column<string>(type: "TEXT", nullable: false),
                    ChannelCount = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SoiFrequencyResource", x => x.FrequencyResourceId);
                });

            // FrequencyResourceId is a required integer but not a foreign key. Cells is a required
            // BLOB. L7Used and L8Used are bools stored as INTEGER 0 or 1.
            migrationBuilder.CreateTable(
                name: "SoiHopsetDefinition",
                columns: table => new
                {
                    HopsetDefinitionId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    FrequencyResourceId = table.Column<int>(type: "INTEGER", nullable: false),
                    NetId = table.Column<int>(type: "INTEGER", nullable: false),
                    TargetDefinition = table.Column<int>(type: "INTEGER", nullable: false),
                    ActiveCommonCount = table.Column<int>(type: "INTEGER", nullable: false),
                    Cells = table.Column<byte[]>(type: "BLOB", nullable: false),
                    LockoutWordCount = table.Column<int>(type: "INTEGER", nullable: false),
                    L7Used = table.Column<bool>(type: "INTEGER", nullable: false),
                    L8Used = table.Column<bool>(type: "INTEGER", nullable: false),
                    Generation = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SoiHopsetDefinition", x => x.HopsetDefinitionId);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // None of the three tables references another, so the drop order does not matter.
            migrationBuilder.DropTable(
                name: "SoiEpShareGroup");

            migrationBuilder.DropTable(
                name: "SoiFrequencyResource");

            migrationBuilder.DropTable(
                name: "SoiHopsetDefinition");
        }
    }
}

/*
 * Adds two nullable TEXT columns, CvllValues and WiiValues, to the MissionPlanGroup table, and
 * Down drops them again. The companion partial class holds the model snapshot this migration
 * targets.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ReceivedKeyProcessorApp.Infrastructure.Data;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations;

public partial class AddMissionGroupWiiCvllLists : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing rows get no value and need no default.
        migrationBuilder.AddColumn<string>(
            name: "CvllValues",
            table: "MissionPlanGroup",
            type: "TEXT",
            nullable: true);

        migrationBuilder.AddColumn<string>(
            name: "WiiValues",
            table: "MissionPlanGroup",
            type: "TEXT",
            nullable: true);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the columns discards any values already stored in them.
        migrationBuilder.DropColumn(
            name: "CvllValues",
            table: "MissionPlanGroup");

        migrationBuilder.DropColumn(
            name: "WiiValues",
            table: "MissionPlanGroup");
    }
}

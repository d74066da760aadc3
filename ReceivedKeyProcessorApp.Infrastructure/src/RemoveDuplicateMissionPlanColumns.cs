/*
 * Moves plan data out of the MissionPlan table into MissionPlanGroup and then drops fifteen
 * columns from MissionPlan. Up runs a raw SQL insert first, while the source columns still exist,
 * and then issues one DropColumn per column. Down adds the same columns back with their types and
 * defaults. Down does not restore the values, and it leaves the MissionPlanGroup rows that Up
 * inserted in place.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    /// <inheritdoc />
    public class RemoveDuplicateMissionPlanColumns : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // First, migrate data from MissionPlan to MissionPlanGroup for records that don't have groups yet
            migrationBuilder.Sql(@"
                -- Migrate existing MissionPlan data to MissionPlanGroup if MissionPlanGroup doesn't exist for the plan
                INSERT INTO MissionPlanGroup (
                    MissionPlanId,
                    BTEKShortTitle, BTEKEdition,
                    WKEKShortTitle, WKEKEdition,
                    KS0ShortTitle, KS0Edition,
                    WiiId, MissionCVLL, Encryption,
                    StartDate, EndDate
                )
                SELECT
                    mp.MissionId,
                    mp.BTEKShortTitleId, mp.BTEKStartEditionId,
                    mp.WKEKShortTitleId, mp.WKEKEditionId,
                    mp.KS0ShortTitleId, mp.KS0EditionId,
                    1, 'R001', 'AES',  -- Default values for missing columns
                    mp.StartDate, mp.EndDate
                FROM MissionPlan mp
                LEFT JOIN MissionPlanGroup mpg ON mpg.MissionPlanId = mp.MissionId
                WHERE mpg.MissionPlanGroupId IS NULL
                  AND (mp.BTEKShortTitleId != 0 OR mp.WKEKShortTitleId != 0 OR mp.KS0ShortTitleId != 0);
            ", suppressTransaction: false);

            // The drops must follow the Sql call because the insert reads StartDate and EndDate
            // from MissionPlan. With suppressTransaction set to false, EF Core runs the insert
            // inside the migration's transaction. The LEFT JOIN with the IS NULL filter picks only
            // plans that have no group row, so a plan that already has a group gets no second row.
            // The inserted row takes its title and edition values from the MissionPlan columns
            // whose names end in Id, and none of those are dropped here. A plan whose three
            // short-title ids are all 0 is skipped and gets no group.
            migrationBuilder.DropColumn(
                name: "BTEKEditionEnd",
                table: "MissionPlan");

            migrationBuilder.DropColumn(
                name: "BTEKEditionStart",
                table: "MissionPlan");

            migrationBuilder.DropColumn(
                name: "BTEKShortTitle",
                table: "MissionPlan");

            // Description, PlanName and Status are not read by the insert above, so their values
            // are lost once these columns are dropped.
            migrationBuilder.DropColumn(
                name: "Description",
                table: "MissionPlan");

            migrationBuilder.DropColumn(
                name: "Encryption",
                table: "MissionPlan");

            // EndDate, and StartDate below, are copied into the new group row before they are
            // dropped. Plans that the insert skipped lose these values.
            migrationBuilder.DropColumn(
                name: "EndDate",
                table: "MissionPlan");

            migrationBuilder.DropColumn(
                name: "KS0Edition",
                table: "MissionPlan");

            migrationBuilder.DropColumn(
                name: "KS0ShortTitle",
                table: "MissionPlan");

            // The insert does not read MissionCVLL or Encryption from MissionPlan. The new group
            // rows get the fixed literals from the SQL instead, so the per-plan values in these
            // columns are discarded.
            migrationBuilder.DropColumn(
                name: "MissionCVLL",
                table: "MissionPlan");

            // MissionWII is not copied either. Each inserted group's WiiId column gets the
            // constant 1 from the insert.
            migrationBuilder.DropColumn(
                name: "MissionWII",
                table: "MissionPlan");

            migrationBuilder.DropColumn(
                name: "PlanName",
                table: "MissionPlan");

            migrationBuilder.DropColumn(
                name: "StartDate",
                table: "MissionPlan");

            migrationBuilder.DropColumn(
                name: "Status",
                table: "MissionPlan");

            migrationBuilder.DropColumn(
                name: "WKEKEdition",
                table: "MissionPlan");

            migrationBuilder.DropColumn(
                name: "WKEKShortTitle",
                table: "MissionPlan");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down brings back only the shape of the columns. Each integer column is non-nullable
            // with a default of 0, so every existing row reads 0 in these columns after a
            // rollback.
            migrationBuilder.AddColumn<int>(
                name: "BTEKShortTitle",
                table: "MissionPlan",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "BTEKEditionStart",
                table: "MissionPlan",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "BTEKEditionEnd",
                table: "MissionPlan",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "WKEKShortTitle",
                table: "MissionPlan",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "WKEKEdition",
                table: "MissionPlan",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "KS0ShortTitle",
                table: "MissionPlan",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "KS0Edition",
                table: "MissionPlan",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // The text columns come back nullable with no default, so existing rows hold null.
            // This includes StartDate and EndDate, even though Up copied their values into
            // MissionPlanGroup.
            migrationBuilder.AddColumn<string>(
                name: "MissionWII",
                table: "MissionPlan",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "MissionCVLL",
                table: "MissionPlan",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Encryption",
                table: "MissionPlan",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "StartDate",
                table: "MissionPlan",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "EndDate",
                table: "MissionPlan",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PlanName",
                table: "MissionPlan",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Description",
                table: "MissionPlan",
                type: "TEXT",
                nullable: true);

            // Status is re-added as a non-nullable integer defaulting to 0, unlike the other
            // columns Up dropped without copying, PlanName and Description, which return as
            // nullable text.
            migrationBuilder.AddColumn<int>(
                name: "Status",
                table: "MissionPlan",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);
        }
    }
}

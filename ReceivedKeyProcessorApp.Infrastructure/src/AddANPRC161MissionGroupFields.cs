/*
 * Adds optional references for three more groups named EFEK, GPS and MKEK to the MissionPlanGroup
 * table, each as a pair of edition and short-title ids, plus a GPSData blob. Up adds the seven
 * nullable columns first. It then indexes each of the six id columns and adds six foreign keys:
 * three to Edition.EditionId and three to ShortTitle.ShortTitleId. Down undoes these steps in
 * reverse order (constraints, then indexes, then columns), so no object is removed while another
 * still rests on it.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    public partial class AddANPRC161MissionGroupFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so rows already in the table take NULL and need no default
            // value. A NULL here means the group has no EFEK edition, and the foreign key added
            // below does not check NULL values.
            migrationBuilder.AddColumn<int>(
                name: "EFEKEditionId",
                table: "MissionPlanGroup",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "EFEKShortTitleId",
                table: "MissionPlanGroup",
                type: "INTEGER",
                nullable: true);

            // GPSData holds raw bytes and gets neither an index nor a foreign key, unlike the six
            // id columns added around it.
            migrationBuilder.AddColumn<byte[]>(
                name: "GPSData",
                table: "MissionPlanGroup",
                type: "BLOB",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "GPSEditionId",
                table: "MissionPlanGroup",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "GPSShortTitleId",
                table: "MissionPlanGroup",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MKEKEditionId",
                table: "MissionPlanGroup",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MKEKShortTitleId",
                table: "MissionPlanGroup",
                type: "INTEGER",
                nullable: true);

            // Each index is named IX_MissionPlanGroup_ followed by its column name. Down drops the
            // indexes by these exact names, so renaming one here means renaming it there as well.
            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_EFEKEditionId",
                table: "MissionPlanGroup",
                column: "EFEKEditionId");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_EFEKShortTitleId",
                table: "MissionPlanGroup",
                column: "EFEKShortTitleId");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_GPSEditionId",
                table: "MissionPlanGroup",
                column: "GPSEditionId");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_GPSShortTitleId",
                table: "MissionPlanGroup",
                column: "GPSShortTitleId");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_MKEKEditionId",
                table: "MissionPlanGroup",
                column: "MKEKEditionId");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_MKEKShortTitleId",
                table: "MissionPlanGroup",
                column: "MKEKShortTitleId");

            // No onDelete is given, so the MigrationBuilder default of no action applies. Deleting
            // an Edition that is still referenced here is refused rather than cascaded, unlike the
            // required BTEK and WKEK references in the model, which cascade.
            migrationBuilder.AddForeignKey(
                name: "FK_MissionPlanGroup_Edition_EFEKEditionId",
                table: "MissionPlanGroup",
                column: "EFEKEditionId",
                principalTable: "Edition",
                principalColumn: "EditionId");

            migrationBuilder.AddForeignKey(
                name: "FK_MissionPlanGroup_Edition_GPSEditionId",
                table: "MissionPlanGroup",
                column: "GPSEditionId",
                principalTable: "Edition",
                principalColumn: "EditionId");

            migrationBuilder.AddForeignKey(
                name: "FK_MissionPlanGroup_Edition_MKEKEditionId",
                table: "MissionPlanGroup",
                column: "MKEKEditionId",
                principalTable: "Edition",
                principalColumn: "EditionId");

            // The short-title foreign keys follow the same pattern and pair with the edition key
            // of the same prefix. Nothing in the schema forces both columns of a pair to be set
            // together, so a row may hold an edition id with a NULL short-title id.
            migrationBuilder.AddForeignKey(
                name: "FK_MissionPlanGroup_ShortTitle_EFEKShortTitleId",
                table: "MissionPlanGroup",
                column: "EFEKShortTitleId",
                principalTable: "ShortTitle",
                principalColumn: "ShortTitleId");

            migrationBuilder.AddForeignKey(
                name: "FK_MissionPlanGroup_ShortTitle_GPSShortTitleId",
                table: "MissionPlanGroup",
                column: "GPSShortTitleId",
                principalTable: "ShortTitle",
                principalColumn: "ShortTitleId");

            migrationBuilder.AddForeignKey(
                name: "FK_MissionPlanGroup_ShortTitle_MKEKShortTitleId",
                table: "MissionPlanGroup",
                column: "MKEKShortTitleId",
                principalTable: "ShortTitle",
                principalColumn: "ShortTitleId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Constraints are dropped before the indexes and columns they depend on, which mirrors
            // the order in which Up created them.
            migrationBuilder.DropForeignKey(
                name: "FK_MissionPlanGroup_Edition_EFEKEditionId",
                table: "MissionPlanGroup");

            migrationBuilder.DropForeignKey(
                name: "FK_MissionPlanGroup_Edition_GPSEditionId",
                table: "MissionPlanGroup");

            migrationBuilder.DropForeignKey(
                name: "FK_MissionPlanGroup_Edition_MKEKEditionId",
                table: "MissionPlanGroup");

            migrationBuilder.DropForeignKey(
                name: "FK_MissionPlanGroup_ShortTitle_EFEKShortTitleId",
                table: "MissionPlanGroup");

            migrationBuilder.DropForeignKey(
                name: "FK_MissionPlanGroup_ShortTitle_GPSShortTitleId",
                table: "MissionPlanGroup");

            migrationBuilder.DropForeignKey(
                name: "FK_MissionPlanGroup_ShortTitle_MKEKShortTitleId",
                table: "MissionPlanGroup");

            // These names must match the ones created in Up exactly, or the drop has nothing to
            // remove.
            migrationBuilder.DropIndex(
                name: "IX_MissionPlanGroup_EFEKEditionId",
                table: "MissionPlanGroup");

            migrationBuilder.DropIndex(
                name: "IX_MissionPlanGroup_EFEKShortTitleId",
                table: "MissionPlanGroup");

            migrationBuilder.DropIndex(
                name: "IX_MissionPlanGroup_GPSEditionId",
                table: "MissionPlanGroup");

            migrationBuilder.DropIndex(
                name: "IX_MissionPlanGroup_GPSShortTitleId",
                table: "MissionPlanGroup");

            migrationBuilder.DropIndex(
                name: "IX_MissionPlanGroup_MKEKEditionId",
                table: "MissionPlanGroup");

            migrationBuilder.DropIndex(
                name: "IX_MissionPlanGroup_MKEKShortTitleId",
                table: "MissionPlanGroup");

            // Dropping these columns discards any ids and GPS data stored since Up ran, so a
            // rollback loses that data.
            migrationBuilder.DropColumn(
                name: "EFEKEditionId",
                table: "MissionPlanGroup");

            migrationBuilder.DropColumn(
                name: "EFEKShortTitleId",
                table: "MissionPlanGroup");

            // GPSData had no index or constraint, so dropping its column needs no earlier step.
            migrationBuilder.DropColumn(
                name: "GPSData",
                table: "MissionPlanGroup");

            migrationBuilder.DropColumn(
                name: "GPSEditionId",
                table: "MissionPlanGroup");

            migrationBuilder.DropColumn(
                name: "GPSShortTitleId",
                table: "MissionPlanGroup");

            migrationBuilder.DropColumn(
                name: "MKEKEditionId",
                table: "MissionPlanGroup");

            migrationBuilder.DropColumn(
                name: "MKEKShortTitleId",
                table: "MissionPlanGroup");
        }
    }
}

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down removes every table this migration creates, running the drops in the order
            // listed. With SQLite foreign key enforcement on, dropping a table does an implicit
            // delete of its rows, which can fail while rows in another table still refer to them.
            // Drop a referencing table before the table it points to, and add any new table to
            // this sequence in that position.
            migrationBuilder.DropTable(
                name: "ApplicationSettings");

            migrationBuilder.DropTable(
                name: "BenignFillMessage");

            migrationBuilder.DropTable(
                name: "EditionCaveat");

            migrationBuilder.DropTable(
                name: "KMIDCaveat");

            migrationBuilder.DropTable(
                name: "MIDSJTRS");

            migrationBuilder.DropTable(
                name: "MIDSJTRSTagTemplates");

            migrationBuilder.DropTable(
                name: "MissionPlanGroup");

            migrationBuilder.DropTable(
                name: "KMID");

            migrationBuilder.DropTable(
                name: "Segment");

            migrationBuilder.DropTable(
                name: "MissionPlan");

            migrationBuilder.DropTable(
                name: "WII");

            migrationBuilder.DropTable(
                name: "Edition");

            migrationBuilder.DropTable(
                name: "KeyStatuses");

            migrationBuilder.DropTable(
                name: "KeyTypes");

            migrationBuilder.DropTable(
                name: "AccountingLegendCodes");

            migrationBuilder.DropTable(
                name: "Caveats");

            migrationBuilder.DropTable(
                name: "Classifications");

            migrationBuilder.DropTable(
                name: "KeyUses");

            migrationBuilder.DropTable(
                name: "Ownerships");

            migrationBuilder.DropTable(
                name: "ShortTitle");

            migrationBuilder.DropTable(
                name: "KeySet");

            migrationBuilder.DropTable(
                name: "MaterialTypes");

            migrationBuilder.DropTable(
                name: "Tier3Payload");

            // Key is dropped last, after every other table in the sequence.
            migrationBuilder.DropTable(
                name: "Key");
        }
    }
}

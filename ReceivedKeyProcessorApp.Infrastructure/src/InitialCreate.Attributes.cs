using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ReceivedKeyProcessorApp.Infrastructure.Data;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(KeyContext))]
    [Migration("20260522022151_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}

using System.Xml;
using LorroRo;
using Xunit;
namespace Tests
{
    public partial class LorroRoTests
    {
        [Fact]
        public void W14TmpTrasladoV4()
        {
            FacturaDeNv1("T-4");
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                broker.AgregarFolios(1);
                var b = new CFDiBuilderV4(db.Conexion, "");
                Assert.True(b.GenerarTraslados("T-4", 1, "", 0, null, null, true), b.strErrorMessage);
                System.Console.WriteLine("W14XML " + b.strRespuestaXML);
            }
        }
    }
}

using System.Runtime.InteropServices;
using KRlPuremBD;
using Xunit;

namespace KRlPuremBD.Tests
{
    public class KRlPuremTests
    {
        [Fact]
        public void CallBeforeSetAppserverIsACOMException()
        {
            var client = new KRlPurem();

            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}

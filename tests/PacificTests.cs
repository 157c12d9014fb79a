/*
 * Checks that Formatos turns a DateTime into a SQL date or time literal chosen by provider number:
 * 2 gives #yyyy/MM/dd# and #HH:mm:ss#, 3 gives quoted yyyyMMdd, and 4 gives quoted yyyy-MM-dd,
 * with 3 and 4 sharing the quoted time.
 */
using System;
using MiteVo;
using Xunit;

namespace Tests
{
    public partial class PacificTests
    {
        [Fact]
        public void DateAndTimeLiteralsFollowTheProviderNumber()
        {
            var when = new DateTime(2024, 3, 5, 9, 5, 7);
            Assert.Equal("#2024/03/05#", Formatos.GenerarFecha(when, 2));
            Assert.Equal("'20240305'", Formatos.GenerarFecha(when, 3));
            Assert.Equal("'2024-03-05'", Formatos.GenerarFecha(when, 4));
            Assert.Equal("#09:05:07#", Formatos.GenerarHora(when, 2));
            Assert.Equal("'09:05:07'", Formatos.GenerarHora(when, 3));
            Assert.Equal("'09:05:07'", Formatos.GenerarHora(when, 4));
        }
    }
}

using System.Text;
using Xunit;

namespace WPF_Tren.Tests
{
    // Контрольная сумма кадров к плате
    public class CRCTests
    {
        [Fact]
        public void CRC8MatchesCheckValueAndStatusFrame()
        {
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0xA1, CRC.CRC8(check, check.Length));

            // Запрос состояния к адресу 1, последний байт ещё 0
            byte[] status = { 0x01, 0x00, 0x04, 0x00 };
            Assert.Equal(0xB4, CRC.CRC8(status, status.Length));
        }
    }
}

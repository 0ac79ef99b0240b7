namespace WPF_Tren
{
    // Класс контрольной суммы кадра: CRC-8 (полином x^8 + x^5 + x^4 + 1, 1-Wire)
    public class CRC
    {
        // Вычисление CRC-8 по байтам array[0] .. array[length - 1]
        public static byte CRC8(byte[] array, int length)
        {
            byte crc = 0;
            for (int i = 0; i < length; i++)
            {
                crc ^= array[i];
                // Младший бит первым, отражённый полином 0x8C
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x01) != 0)
                        crc = (byte)((crc >> 1) ^ 0x8C);
                    else
                        crc >>= 1;
                }
            }
            return crc;
        }
    }
}

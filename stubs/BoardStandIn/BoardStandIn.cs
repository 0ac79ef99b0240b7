// Заглушка (stand-in) платы управления наливом и её четырёх ДУТов: не настоящее устройство,
// а простая замена, чтобы программа могла работать без платы. Запуск:
// dotnet run --project stubs/BoardStandIn -- PORT
// (PORT: дальний конец виртуальной пары COM-портов в Windows, псевдотерминал в Linux).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using WPF_Tren;

namespace BoardStandIn
{
    // Плата: кадры [адрес, код, длина, данные..., CRC8], налив 1 л/с в один бак
    public class Board
    {
        const double LitresPerSecond = 1.0;

        double pouring;         // Текущий налив, литры
        double dose;            // Заданная доза
        double tank;            // Литров в баке
        double total;           // Всего налито с запуска
        bool klapan;            // Клапан открыт
        bool paused;            // Пауза
        bool llsOn;             // ДУТы включены
        Stopwatch clock = Stopwatch.StartNew();
        double lastSeconds;

        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: BoardStandIn PORT");
                return;
            }
            SerialPort port = new SerialPort(args[0], 9600);
            port.ReadTimeout = 200;
            port.Open();
            Console.WriteLine("board stand-in on " + args[0]);
            new Board().Run(port);
        }

        // Приём кадров: байты копятся, пока не наберётся длина из байта 2
        void Run(SerialPort port)
        {
            List<byte> frame = new List<byte>();
            while (true)
            {
                try
                {
                    frame.Add((byte)port.ReadByte());
                }
                catch (TimeoutException)
                {
                    // Пауза в потоке: обрывок кадра отбрасывается
                    frame.Clear();
                    continue;
                }
                if (frame.Count < 3 || frame.Count < frame[2])
                    continue;
                byte[] reply = Answer(frame.ToArray());
                frame.Clear();
                if (reply != null)
                {
                    port.Write(reply, 0, reply.Length);
                    Console.WriteLine("-> " + Convert.ToHexString(reply));
                }
            }
        }

        // Разбор кадра и ответ (null, если ответа нет)
        byte[] Answer(byte[] frame)
        {
            byte crc = frame[frame.Length - 1];
            frame[frame.Length - 1] = 0;
            bool crcOk = CRC.CRC8(frame, frame.Length) == crc;
            frame[frame.Length - 1] = crc;
            Console.WriteLine("<- " + Convert.ToHexString(frame) + (crcOk ? "" : " bad CRC, ignored"));
            if (!crcOk)
                return null;

            Update();
            switch (frame[1])
            {
                case 0x00:
                    return StatusReply(frame[0]);
                case 0x02:
                    pouring = 0;
                    dose = ((frame[3] << 8) | frame[4]) + frame[5] / 100.0;
                    klapan = dose > 0;
                    paused = false;
                    break;
                case 0x04:
                    paused = true;
                    break;
                case 0x06:
                    paused = false;
                    break;
                case 0x08:
                    klapan = false;
                    paused = false;
                    break;
                case 0x10:
                    llsOn = frame[3] == 1;
                    break;
                case 0x12:
                    return DutReply(frame[0]);
            }
            return null;
        }

        // Налив растёт со временем, пока не достигнет дозы
        void Update()
        {
            double now = clock.Elapsed.TotalSeconds;
            if (klapan && !paused)
            {
                double add = Math.Min((now - lastSeconds) * LitresPerSecond, dose - pouring);
                pouring += add;
                tank += add;
                total += add;
                if (pouring >= dose)
                    klapan = false;
            }
            lastSeconds = now;
        }

        // Ответ 0x01: флаги, суммарный счётчик (3 байта), текущий налив (2 байта + сотые)
        byte[] StatusReply(byte addr)
        {
            byte[] reply = new byte[11];
            reply[3] = 0x04;
            if (klapan)
                reply[3] |= 0x01;
            if (paused)
                reply[3] |= 0x08;
            int counter = (int)total;
            reply[4] = (byte)(counter >> 16);
            reply[5] = (byte)(counter >> 8);
            reply[6] = (byte)counter;
            int hundredths = (int)Math.Round(pouring * 100);
            reply[7] = (byte)(hundredths / 100 >> 8);
            reply[8] = (byte)(hundredths / 100);
            reply[9] = (byte)(hundredths % 100);
            return Seal(reply, addr, 0x01);
        }

        // Ответ 0x13: показания ДУТов, линейные от литров в баке, свои у каждого датчика
        byte[] DutReply(byte addr)
        {
            byte[] reply = new byte[12];
            for (int n = 1, h = 3; n <= 4; n++, h += 2)
            {
                int value = llsOn ? (int)Math.Min(65535, 100 * n + 20 * n * tank) : 0;
                reply[h] = (byte)(value >> 8);
                reply[h + 1] = (byte)value;
            }
            return Seal(reply, addr, 0x13);
        }

        static byte[] Seal(byte[] reply, byte addr, byte code)
        {
            reply[0] = addr;
            reply[1] = code;
            reply[2] = (byte)reply.Length;
            reply[reply.Length - 1] = CRC.CRC8(reply, reply.Length);
            return reply;
        }
    }
}

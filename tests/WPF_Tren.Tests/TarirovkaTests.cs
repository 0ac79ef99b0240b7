/*
 * Tests the calibration rules of Tarirovka by setting its public fields directly on a fresh
 * instance in each test: a pour plan split into portions with the remainder last, a pause counter,
 * and per-slot averaging of DUT readings.
 */
using Xunit;

namespace WPF_Tren.Tests
{
    // Правила тарировки: план налива, пауза между порциями, усреднение ДУТов
    public class TarirovkaTests
    {
        [Fact]
        public void PlanPoursTheTankInPortionsWithTheRemainderLast()
        {
            Tarirovka tarir = new Tarirovka { portion = 3 };
            int steps = tarir.ItterationCalculate(10, 3);
            Assert.Equal(4, steps);

            double[] doses = new double[steps];
            for (int i = 0; i < steps; i++)
            {
                // Passing the running portionSum (0, 3, 6, 9) caps the fourth dose at the
                // remaining 10 - 9 = 1.
                doses[i] = tarir.DoseCalculation(10, tarir.portionSum);
                tarir.portionSum += doses[i];
            }
            Assert.Equal(new double[] { 3, 3, 3, 1 }, doses);
            Assert.Equal(10, tarir.portionSum);

            // Бак, который делится на порцию нацело
            Assert.Equal(3, tarir.ItterationCalculate(9, 3));
            // With 9 - 6 = 3 left, which equals the portion, the last dose is a full portion.
            Assert.Equal(3, tarir.DoseCalculation(9, 6));
        }

        [Fact]
        public void PauseEndsOnEveryPauseTimesThreePlusOneCall()
        {
            Tarirovka tarir = new Tarirovka { pause = 2 };
            for (int round = 0; round < 2; round++)
            {
                for (int i = 0; i < 6; i++)
                    Assert.False(tarir.isPaused());
                // With pause = 2, true comes on every seventh call (2 * 3 + 1), and the count
                // restarts.
                Assert.True(tarir.isPaused());
            }

            Tarirovka noPause = new Tarirovka { pause = 0 };
            Assert.True(noPause.isPaused());
            Assert.True(noPause.isPaused());
        }

        [Fact]
        public void FiltrationAveragesReadingsAndClearFilterKeepsDut()
        {
            Tarirovka tarir = new Tarirovka();
            tarir.filt[0].filter = 300;
            tarir.filt[0].amount = 3;
            tarir.filt[1].filter = 7;
            tarir.filt[1].amount = 2;
            tarir.filt[2].filter = 9;
            tarir.filt[2].dut = 55;

            // Each slot becomes filter / amount: 300 / 3 = 100 and 7 / 2 = 3, while slot 2, with
            // amount 0, keeps 9.
            tarir.Filtration();
            Assert.Equal(100, tarir.filt[0].filter);
            Assert.Equal(3, tarir.filt[1].filter);
            Assert.Equal(9, tarir.filt[2].filter);

            tarir.ClearFilter();
            Assert.Equal(0, tarir.filt[0].filter);
            Assert.Equal(0, tarir.filt[0].amount);
            Assert.Equal(55, tarir.filt[2].dut);
        }
    }
}

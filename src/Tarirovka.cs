using System;
using System.Collections.ObjectModel;

namespace WPF_Tren
{
    // Класс запуска режима тарирвоки - дозирования сырья в зависимости от выбраннного дута 
    // необходим для отбора проб сырья в пробирку
    public class Tarirovka
    {

        private const int TimeMultiplier = 3;   // Множитель для отслеживания интервала времени паузы
        private const int DutsAmount = 4;       // Количество дутов
        public int pause;                       // Пауза - период для отслеживания интервала запроса массы
        public int size;                        // Размер пробирки/колбы для отбора пробы сырья
        public int pouringItterationAll;        // Общее количество доз налива
        public int pouringItterationCurrent;    // Текущий номер дозы
        public double portion;                  // Доза сырья для набора
        public double portionSum;               // Текущее набранное количество сырья

        private int timeCounter;                // Счетчик времени
        public int dutRequestDivider;           // Делитель, указывающий количество запросов массы для среднего значения массы
      
        // Структура, указывающая указывает ли дут на запрос масс сырья
        public dutFiltration[] filt;

       // Таблица с данными о выбранных датчиках
        public ObservableCollection<TableDutInfo> tableDuts;

        // Структура, указывающая какие дуты выбраны для дозирования - получения массы сырья
        public bool[] dutChoice;
        public Tarirovka()
        {
            pause = 0;
            size = 0;
            pouringItterationCurrent = 0;
            pouringItterationAll = 0;
            portion = 0;
            portionSum = 0;
            timeCounter = 0;
            dutRequestDivider = 0;
            // dutFiltration is a struct, so filt[i].field writes go straight into the array
            // element; a copied element would not update it.
            filt = new dutFiltration[DutsAmount];
            dutChoice = new bool[DutsAmount];
            for (int i = 0; i < DutsAmount; i++)
            {
                filt[i].dut = 0;
                filt[i].filter = 0;
                filt[i].amount = 0;
                dutChoice[i] = false;
            }
        }

        // Метод, отслеживающий интервал запроса массы сырья лз всем дутам
        public bool isPaused()
        {
            // Returns true once every pause * TimeMultiplier + 1 calls, then restarts the count.
            // For example, with pause = 2 the counter runs 0..6 and the 7th call returns true.
            // With pause = 0 every call returns true.
            if (pause * TimeMultiplier == timeCounter)
            {
                // Reset before returning so the next interval is counted from zero.
                timeCounter = 0;
                return true;
            }
            else
            {
                timeCounter++;
                return false;
            }
        }

        // Метод вычисления массы сычья при налтии часть от целой массы сырья в приборе
        public void Filtration()
        {
            for (int i = 0; i < DutsAmount; i++)
            {
                // A dut with no readings is skipped to avoid dividing by zero, so its filter keeps
                // its sum (0 after ClearFilter).
                if (filt[i].amount != 0)
                    filt[i].filter /= filt[i].amount;
            }
        }

        // Метод очищения масс выбраных дутов
        public void ClearFilter()
        {
            // Only the count and the sum are reset; the dut field is kept.
            for (int i = 0; i < DutsAmount; i++)
            {
                filt[i].amount = 0;
                filt[i].filter = 0;
            }
        }

        // Метод вычислений количества шагов налива
        public int ItterationCalculate(int dimens, double dose)
        {
            // Rounds up: the number of full doses, plus one for any remainder. For example, dimens
            // 10 and dose 3 give floor 3, remainder 1, so 4 steps.
            int steps = Convert.ToInt32(Math.Floor(dimens / dose));
            if (dimens % dose != 0)
                steps++;
            return steps;
        }
        
        // Метод вычисления масс сырья за один шаг налива
        public double DoseCalculation(int dimens, double sum)
        {
            // Every step pours portion except the last, which gets only what remains. For example,
            // with dimens 10, portion 3 and sum 9, the step returns 1.
            if (dimens - sum >= this.portion)
                return this.portion;
            else
                return dimens - sum;
        }
    }
}

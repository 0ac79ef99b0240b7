using System;

namespace WPF_Tren
{
    // Класс, отслеживающий состояние процесса и автомата прибора
    public class State
    {
        // Конфигурация состояния процесса
        public enum Configuration
        {
            STOP = 0,
            START,
            PAUSE,
        }

        // Тип операции при состоянии START
        public enum Type
        {
            NONE = 0,
            POURING,
            TARING,
        }

        // Конфигурация состояния
        public Configuration conf;

        // Тип операции при запущенном процессе
        public Type kind;

        // Сумма отклонений весов(датчиков положения)
        public double pouring;

        // Предыдущее значение суммы отклонений весов(датчиков положения)
        public double prevPouring; 

        // Сумма отклонений весов(датчиков положения)
        public double pouringDelta;

        // Счетчик итераций 
        public int totalCounter;

        // Доза для налива
        public double dose;

        // Сигнал разрешения счета
        public int trekerPermit;

        // Статус паузы
        public int pauseStatus;

        // Состояние клапана в предыдущем пуллинге
        public int klapanStatePast;

        // Состояние клапана 
        public int klapanState;
        
        // Изменилось ли состояние клапана
        public bool klapanStateChange;

        // Счетчик вызовов налива 
        public int pouringCounter;

        // Получен ли ответ от плат на запрос/команду
        public bool isAnswered;

        // Конструктор состояния системы
        public State()
        {
            // Starts stopped with no operation and all counters and flags cleared. Fields not
            // listed here, such as dose and pouringDelta, keep the zero default.
            conf = Configuration.STOP;
            kind = Type.NONE;
            pouring = 0;
            prevPouring = 0;
            totalCounter = 0;
            trekerPermit = 0;
            pauseStatus = 0;
            klapanState = 0;
            klapanStatePast = 0;
            klapanStateChange = false;
            pouringCounter = 0;
            isAnswered = false;
        }
    }
}

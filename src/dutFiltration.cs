namespace WPF_Tren
{
    // Структура для масивирования графы для какого дура кнопка  навливается
    public struct dutFiltration
    {
        /// <summary>
        /// amount and filter are accumulated together; Filtration turns filter into filter /
        /// amount.
        /// </summary>
        public int amount;          // Количество запросов
        public int filter;          // Сумма показаний весов (считываемых с датчика положения)

        public int dut;             // Поле дута
    }
}

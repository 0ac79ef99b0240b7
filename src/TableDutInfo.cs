namespace WPF_Tren
{
    // Класс для отслеживания текущих показаний весов (точнее, показаний датчиков положения) на каждом дуте
    public class TableDutInfo
    { 
        /// <summary>
        /// Properties are public get/set so a table of these rows can bind to them.
        /// </summary>
        public double Fill { get; set; }
        public int DUT1 { get; set; }
        public int DUT2 { get; set; }
        public int DUT3 { get; set; }
        public int DUT4 { get; set; }
    }
}

/*
 * Holds one control command: a byte message stored by CreateCommand and returned by TakeMessage,
 * plus a completion flag that starts false and is accessed through isFlagComplete.
 */
namespace WPF_Tren
{
    // Класс управляющей команды
    public class Comand
    {
        bool isComplete;        
        
        byte[] mesage;

        public Comand()
        { isComplete = false; }

        // Подготовка сообщения
        public void CreateCommand(int dimens, byte[] arr)
        {
            // The array reference itself is kept, so later changes to the caller's array show up
            // here.
            mesage = arr;
        }


        // Метод получения значения закочили ли команды
        public bool isFlagComplete
        {
            get
            {
                return this.isComplete;
            }
            set
            {
                this.isComplete = value;
            }
        }

        public byte[] TakeMessage()
        {
            // Returns null until CreateCommand has been called.
            return mesage;
        }
    }
}

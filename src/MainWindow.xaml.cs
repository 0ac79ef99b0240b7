/*
 * Drives a serial-connected dosing device from a WPF window. Button handlers and the taring
 * routine build one command frame at a time into the command field, and a 350 ms dispatcher tick
 * transmits whatever frame is pending. Replies are read in the port's DataReceived handler into
 * the 16-slot answer buffer and decoded into the shared State object (valve, permit and pause
 * bits, counters, current pour) or into the four Tarirovka sensor slots. While the port is open,
 * each tick paints the status lights from that state, detects a stalled pour, advances the POURING
 * or TARING workflow, queues a status request when due and then sends. The connect button must
 * open the port first, because it builds the first command and starts the timer; taring then pours
 * repeated portions, samples the sensors between them and keeps one table row per portion for the
 * save button to write.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO.Ports;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Globalization;

namespace WPF_Tren {
    /// <summary>
    /// Interaction with the main window.
    /// </summary>
    public partial class MainWindow : Window {
        //Declaring timer
        private DispatcherTimer timer;

        //Creation of the serial object for interaction purposes
        private SerialPort port;

        //The object for discribing all the state of local serial interactions
        private State director;

        //The object for sending control commands to ZALLENIX
        private Comand command;

        //The object for tarir
        Tarirovka tarir;

        //Constant dimension of buff mas
        const int ANSWER_DIMENS = 16;

        //Buff mas for incoming serial data
        int[] answer;

        //The constructor
        public MainWindow() {
            //Init of the main window
            this.InitializeComponent();
            //Timer creation and init
            timer = new DispatcherTimer();
            // Frames are sent only from Timer_Tick, so this 350 ms interval sets the pace of every
            // exchange and the time base of the stall and sampling counts; the timer runs only
            // while the port is open.
            timer.Tick += Timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 0, 0, 350);

            //The serial object creation
            port = new SerialPort();

            //Strategy for the correct port naming
            port.PortName = SetPortName(port.PortName);

            //Changing flag when data come
            port.DataReceived += Port_DataReceived;

            //Initialization
            director = new State();
            // The buffer holds one reply frame: slot 1 carries the reply code and the payload
            // starts at slot 3.
            answer = new int[ANSWER_DIMENS];
            for(int i = 0; i < ANSWER_DIMENS; i++)
                answer[i] = 0;

        }

        //The event versus data appearance in the port
        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e) {
            //Reading the device's answer
            int count = 0;

            //Reading all bytes available in the port
            try {
                // Drains every byte currently buffered. Each event starts writing at slot 0, and
                // count stops at ANSWER_DIMENS, so bytes past slot 15 are read but dropped.
                while (port.BytesToRead != 0) {
                    int received = port.ReadByte();
                    if(count < ANSWER_DIMENS)
                        answer[count++] = received;
                };
            }
            catch(TimeoutException) {
                MessageBox.Show("TimeOut Exception");
            }
            catch(InvalidOperationException) {
                MessageBox.Show("Invalid Operation");
            }


            //Status information checking
            if(answer[1] == 0x01) {
                //Klapan state checking
                director.klapanState = answer[3] & 0x1;

                // klapanStateChange marks only an edge of the valve bit; klapanStatePast keeps the
                // last level so repeated replies with the same bit do not raise it again.
                if(director.klapanState != director.klapanStatePast) {
                    director.klapanStateChange = true;
                    director.klapanStatePast = director.klapanState;
                }

                //Tarir permission
                director.trekerPermit = answer[3] & 0x04;

                //Pause signal checking
                director.pauseStatus = answer[3] & 0x08;

                //Total counter
                director.totalCounter = answer[4];
                // Bytes 4, 5 and 6 form a big-endian 24-bit total: 0x01, 0x02, 0x03 gives 0x010203
                // = 66051.
                director.totalCounter <<= 8;
                director.totalCounter |= answer[5];
                director.totalCounter <<= 8;
                director.totalCounter |= answer[6];

                //Current pouring 
                int whole = answer[7];
                // Bytes 7 and 8 are whole litres, big-endian, and byte 9 is hundredths: 0x01,
                // 0x2C, 45 gives 300 + 0.45 = 300.45.
                whole <<= 8;
                whole |= answer[8];
                director.pouring = whole;

                int fraction = answer[9];
                director.pouring += (fraction/100.0);

            }

            //DUT reading
            if(answer[1] == 0x13) {
                // A 0x13 reply carries four big-endian 16-bit sensor values; h steps through 3, 5,
                // 7 and 9, so sensor i takes bytes h and h+1. tarir must already exist here, since
                // the 0x12 request is built only inside the taring branch.
                for(int i = 0, h = 3; i < 4; i++, h += 2) {
                    tarir.filt[i].dut = answer[h];
                    tarir.filt[i].dut <<= 8;
                    tarir.filt[i].dut |= answer[h+1];
                }
            }

            //Flag for detecting incomin data
            director.isAnswered = true;

            // Clearing after decoding keeps a stale reply code in slot 1 from being decoded again
            // when a later event reads fewer bytes.
            for(int i = 0; i < answer.Length; i++)
                answer[i] = 0;
        }

        //Changing filling rect levels
        void FillingLevelChange(int amountLevel, int currentLevel) {
            // Multiplying before the integer division makes the last iteration give 165.
            // amountLevel must not be 0.
            FillingRect.Height = 160 * currentLevel / amountLevel + 5;
        }

        //The event versus timer's tick
        private void Timer_Tick(object sender, EventArgs e) {

            //Close port and nullifing vars
            if(!port.IsOpen) {
                // A lost port ends any pour or taring in local state and stops the timer, so no
                // more frames go out until the connect button reopens the port.
                director.conf = State.Configuration.STOP;
                director.kind = State.Type.NONE;
                timer.Stop();
                MessageBox.Show("Нет связи");
                return;
            }

            //Status checking
            if(director.klapanState == 0) {
                // The valve light follows bit 0 of the last status reply and keeps its colour when
                // no reply comes, because klapanState is written only by status decoding.
                klapanCircle.Fill = Brushes.Red;
            }
            else {
                klapanCircle.Fill = Brushes.Lime;
            }

            // trekerPermit and pauseStatus keep the masked bit, so they equal 0x04 or 0x08 when
            // set and 0 otherwise.
            if(director.trekerPermit == 0x04) {
                treckerCircle.Fill = Brushes.Lime;
            }
            else {
                treckerCircle.Fill = Brushes.Red;
            }


            if(director.pauseStatus == 0x08) {
                pauseCircle.Fill = Brushes.Lime;
            }
            else
                pauseCircle.Fill = Brushes.Red;


            // Port_DataReceived sets isAnswered and the end of every tick clears it, so this light
            // is green only if some reply arrived since the previous tick.
            if(director.isAnswered) {
                efrConnectionCircle.Fill = Brushes.Lime;
            }
            else {
                efrConnectionCircle.Fill = Brushes.Red;
            }
            //End of status checking

            //Measuring the progress: all pouring not start if nothing was output 
            if(director.conf == State.Configuration.START) {
                // Stall detection: pouringCounter counts ticks in which pouring did not change,
                // and any change resets it. After a change, the 11th unchanged tick pushes it past
                // 10, about 11 × 350 ms = 3.85 s, and the pour is then treated as finished by
                // switching to STOP.
                director.pouringCounter ++;
                director.pouringDelta = director.pouring - director.prevPouring;
                if(director.pouringDelta != 0) {
                    director.pouringCounter = 0;
                    //Fixation of the currents        
                    director.prevPouring = director.pouring;
                }
                else {
                    if(director.pouringCounter > 10) {
                        director.pouringCounter = 0;
                        //Fixation of the currents        
                        director.prevPouring = director.pouring;
                        director.conf = State.Configuration.STOP;
                        director.klapanStateChange = false;
                    }
                }

            }

            //Pouring state in counters 
            if(director.kind == State.Type.POURING) {
                totalCounterBox.Text = director.totalCounter.ToString();
                currentPouringBox.Text = director.pouring.ToString("f2");

                // Counters are refreshed once more on the tick that sees STOP, then kind returns
                // to NONE and they stop updating.
                if(director.conf == State.Configuration.STOP) 
                    director.kind = State.Type.NONE; 
            }

            //Taring proccess
            if(director.kind == State.Type.TARING) {
                // While TARING, STOP comes only from the stall detection above and marks the end
                // of a portion. When tarir.isPaused() returns true the portion is recorded and the
                // next one is started; until then the sensors are sampled in the else branch.
                if(director.conf == State.Configuration.STOP) {
                    if(tarir.isPaused()) {
                        // pouringItterationCurrent counts recorded portions and drives both the
                        // counter label and the fill rectangle, e.g. 2 of 8 portions gives 160 * 2
                        // / 8 + 5 = 45.
                        tarir.pouringItterationCurrent++;

                        taringCounterBox.Content = tarir.pouringItterationCurrent.ToString();

                        //Changing filling rect level
                        FillingLevelChange(tarir.pouringItterationAll, tarir.pouringItterationCurrent);

                        //DUTs filtration
                        tarir.Filtration();

                        //data putting in DUT's box  
                        dutBox1.Text = (tarir.filt[0].filter).ToString();
                        // Each box shows tarir.filt[i].filter as left by Filtration, which
                        // receives the sums and non-zero counts gathered at divider step 7.
                        dutBox2.Text = (tarir.filt[1].filter).ToString();
                        dutBox3.Text = (tarir.filt[2].filter).ToString();
                        dutBox4.Text = (tarir.filt[3].filter).ToString();

                        //putting data into the table
                        if(tarir.tableDuts == null) {
                            // The first recorded portion creates the collection, binds it to the
                            // grid and styles the grid once; later portions only add rows, which
                            // the ObservableCollection reports to the bound grid. Fill is the
                            // running portionSum, so each row pairs the cumulative volume with the
                            // four filtered readings.
                            tarir.tableDuts = new ObservableCollection<TableDutInfo> {
                                new TableDutInfo {Fill = tarir.portionSum, DUT1 = tarir.filt[0].filter, DUT2 = tarir.filt[1].filter, DUT3 = tarir.filt[2].filter, DUT4 = tarir.filt[3].filter}
                            };

                            dataGridTable.ItemsSource = tarir.tableDuts;
                            dataGridTable.RowBackground = Brushes.Black;
                            dataGridTable.HorizontalGridLinesBrush = Brushes.White;
                            dataGridTable.VerticalGridLinesBrush = Brushes.White;

                        }
                        else { 
                            tarir.tableDuts.Add(new TableDutInfo {Fill = tarir.portionSum, DUT1 = tarir.filt[0].filter, DUT2 = tarir.filt[1].filter, DUT3 = tarir.filt[2].filter, DUT4 = tarir.filt[3].filter});
                        }
                        
                        
                        //Next itteration preparing: filter refreshing and doze recalculation
                        tarir.ClearFilter();

                        //Starting with the measuring DUT s
                        tarir.dutRequestDivider = 0;

                        //1)Stoping LLSs:
                        SetLLS(Convert.ToByte(adresBox.Text), false);

                        // After the last planned portion the workflow ends here without starting a
                        // new pour.
                        if(tarir.pouringItterationAll == tarir.pouringItterationCurrent) {
                            director.kind = State.Type.NONE;
                        } else {
                            //2)New Start
                            director.dose = tarir.DoseCalculation(tarir.size, tarir.portionSum);
                            // Zeroing the pour baselines keeps the new portion's first delta from
                            // subtracting the previous portion's final volume.
                            director.conf = State.Configuration.START;
                            director.pouringDelta = 0;
                            director.pouring = 0;
                            director.prevPouring = 0;
                            // The sensors-off frame is sent now, because StartPortion replaces the
                            // pending command.
                            SendMes(command.TakeMessage());
                            StartPortion(director.dose, Convert.ToByte(adresBox.Text));
                        }
                    }
                    else {
                        //Reading values from LLS itteratevly
                        if(tarir.dutRequestDivider == 0) {
                            // Sampling schedule, one step per tick: at 0 the sensors are switched
                            // on, 1 to 5 only wait, 6 requests readings, 7 adds the reply to the
                            // sums, and 8 wraps back to 6. After the first 6 ticks (2.1 s), each
                            // sample takes two ticks (700 ms), and the reply to step 6 must arrive
                            // within one tick to be counted at step 7.
                            SetLLS(Convert.ToByte(adresBox.Text), true);
                        }

                        if(tarir.dutRequestDivider == 6) {
                            DUTReading(Convert.ToByte(adresBox.Text));
                        }

                        //Filtration
                        if(tarir.dutRequestDivider == 7) {
                            // A zero reading adds nothing and is not counted in amount, so amount
                            // is the number of non-zero samples behind each sum.
                            for(int i = 0; i < tarir.filt.Length; i++) {
                                tarir.filt[i].filter += tarir.filt[i].dut;
                                if(tarir.filt[i].dut != 0)
                                    tarir.filt[i].amount ++;
                            }
                        }

                        tarir.dutRequestDivider ++;

                        if(tarir.dutRequestDivider == 8)
                            tarir.dutRequestDivider = 6;

                    }
                }
                else {
                    //Tarir state into counters
                    taringTextBox.Text = director.pouring.ToString("f2");
                    //All pouring sum counter: pouringDelta is only fresh while START
                    if(director.conf == State.Configuration.START)
                        tarir.portionSum += director.pouringDelta;
                    // portionSum grows by each change in pouring: readings 0, 1.20, 2.50 give
                    // deltas 1.20 and 1.30, totalling 2.50, and unchanged ticks add 0 because the
                    // START block has already moved prevPouring up.
                    taringSumTextBox.Text = tarir.portionSum.ToString("f2");
                }
            }

            //The status request
            if(command.isFlagComplete)
                StatusPortion(Convert.ToByte(adresBox.Text));


            //Sending commands
            SendMes(command.TakeMessage()); 

            // Setting isFlagComplete on the command just sent lets the next tick replace it with a
            // status request; a command built in between by a handler or the taring branch is a
            // new object and is judged by its own flag.
            command.isFlagComplete = true;
            // Cleared here so the connection light on the next tick reflects only replies that
            // arrive in between.
            director.isAnswered = false;
        }

        //The strategy of retrieving port names
        private string SetPortName(string defaultPortName) {
            // Lists the ports present now. The name passed in is returned unchanged; the port's
            // name that is used is taken from the combo box when connecting.
            foreach(string s in SerialPort.GetPortNames()) {
                PortComboBox.Items.Add(s);
            }
            if(PortComboBox.Items.Count != 0) {
                PortComboBox.SelectedIndex = 0;
            }
            return defaultPortName;
        }

        //Message sending
        private void SendMes(byte[] mes) {
            //Trying to write in serial port
            try {
                // Writes the whole frame. A failure is only reported, and callers go on as if the
                // frame was sent.
                port.Write(mes, 0, mes.Length);
            }
            catch(InvalidOperationException) {
                MessageBox.Show("Не удалось отправить сообщение");
            }
            catch(TimeoutException) {
                MessageBox.Show("Превышен временной таймаут");
            }
        }

        //Pouring start 
        private void StartPortion(double litres, byte addr) {
            //Creating serial data
            byte[] array = new byte[7];

            //The dose is sent in hundredths of a litre
            litres = Math.Round(litres, 2);
            //whole part of float number
            int whole = Convert.ToInt32(Math.Truncate(litres));
            //fractional part of float number
            int fractional = (int)Math.Round((litres - Math.Truncate(litres)) * 100);

            // Frame layout shared by the builders: address, command code, total frame length,
            // payload, then a CRC8 over the whole array, computed while its last byte is still 0.
            // Each builder replaces command, so only the most recently built frame is sent at the
            // next transmit.
            array[0] = addr;
            array[1] = 0x02;
            array[2] = 0x07;
            // The dose goes out as whole litres in bytes 3 and 4, big-endian, plus hundredths in
            // byte 5: 12.5 gives 0x00, 0x0C, 50, and 300.25 gives whole 300 = 0x012C, so 0x01,
            // 0x2C, 25.
            if(litres < 256) {
                array[3] = 0;
                array[4] = (byte)whole;

            }
            else if(litres < 65535) {
                array[3] = (byte)(whole >> 8);
                array[4] |= (byte)whole;
            }
            array[5] = (byte)fractional;

            byte crc = CRC.CRC8(array, array.Length);
            array[6] = crc;

            command = new Comand();
            command.CreateCommand(array.Length, array);

        }

        //Pausing all pouring proccess
        private void PausePortion(byte addr) {
            //Creating serial data
            byte[] array = new byte[4];

            array[0] = addr;
            array[1] = 0x04;
            array[2] = 0x04;

            byte crc = CRC.CRC8(array, array.Length);
            array[3] = crc;

            command = new Comand();
            command.CreateCommand(array.Length, array);
        }

        //Continuing the paused pouring
        private void ContinuePortion(byte addr) {
            //Creating serial data
            byte[] array = new byte[4];

            array[0] = addr;
            array[1] = 0x06;
            array[2] = 0x04;

            byte crc = CRC.CRC8(array, array.Length);
            array[3] = crc;

            command = new Comand();
            command.CreateCommand(array.Length, array);
        }

        //Stop pouring all
        private void StopPortion(byte addr) {
            //Creating serial data
            byte[] array = new byte[4];

            array[0] = addr;
            array[1] = 0x08;
            array[2] = 0x04;

            byte crc = CRC.CRC8(array, array.Length);
            array[3] = crc;

            command = new Comand();
            command.CreateCommand(array.Length, array);
        }

        //A needcommand to check that everything is alright
        private void StatusPortion(byte addr ) {
            //Creating serial data
            byte[] array = new byte[4];

            // Status request, code 0x00; a reply coded 0x01 is what Port_DataReceived decodes as
            // status.
            array[0] = addr;
            array[1] = 0x00;
            array[2] = 0x04;

            byte crc = CRC.CRC8(array, array.Length);
            array[3] = crc;

            command = new Comand();
            command.CreateCommand(array.Length, array);
        }

        //Request for reading DUTs in a tarirovka
        private void DUTReading(byte addr) {
            //Creating serial data
            byte[] array = new byte[4];

            // Asks for sensor readings; Port_DataReceived decodes replies coded 0x13 into
            // tarir.filt.
            array[0] = addr;
            array[1] = 0x12;
            array[2] = 0x04;

            byte crc = CRC.CRC8(array, array.Length);
            array[3] = crc;

            command = new Comand();
            command.CreateCommand(array.Length, array);
        }

        //Switching LLSs on or off in a tarirovka
        private void SetLLS(byte addr, bool trigger) {
            //Creating serial data
            byte[] array = new byte[5];

            array[0] = addr;
            array[1] = 0x10;
            array[2] = 0x05;
            // Byte 3 is 0x01 to switch the sensors on and 0x00 to switch them off, and the CRC is
            // taken after it is set.
            if(trigger) {
                array[3] = 0x01;
                byte crc = CRC.CRC8(array, array.Length);
                array[4] = crc;
            }
            else {
                array[3] = 0x00;
                byte crc = CRC.CRC8(array, array.Length);
                array[4] = crc;
            }

            command = new Comand();
            command.CreateCommand(array.Length, array);
        }



        //The procedure versus digits pouring
        private void DigitFilling(TextBox container, string digit) {
            // The hint text or a lone 0 is replaced by the first digit, so pressing 0 then 5 gives
            // 5 rather than 05; otherwise digits are appended.
            if(container.Text == "0" || container.Text == "Ввод дозы")
                container.Text = digit;
            else
                container.Text += digit;
        }

        //Key input handle
        private void Button1_Click(object sender, RoutedEventArgs e) {
            DigitFilling(doseTextBox, "1");
        }

        private void Button2_Click(object sender, RoutedEventArgs e) {
            DigitFilling(doseTextBox, "2");
        }

        private void Button3_Click(object sender, RoutedEventArgs e) {
            DigitFilling(doseTextBox, "3");
        }

        private void Button4_Click(object sender, RoutedEventArgs e) {
            DigitFilling(doseTextBox, "4");
        }

        private void Button5_Click(object sender, RoutedEventArgs e) {
            DigitFilling(doseTextBox, "5");
        }

        private void Button6_Click(object sender, RoutedEventArgs e) {
            DigitFilling(doseTextBox, "6");
        }

        private void Button7_Click(object sender, RoutedEventArgs e) {
            DigitFilling(doseTextBox, "7");
        }

        private void Button8_Click(object sender, RoutedEventArgs e) {
            DigitFilling(doseTextBox, "8");
        }

        private void Button9_Click(object sender, RoutedEventArgs e) {
            DigitFilling(doseTextBox, "9");
        }

        private void Button0_Click(object sender, RoutedEventArgs e) {
            DigitFilling(doseTextBox, "0");
        }

        private void ButtonDot_Click(object sender, RoutedEventArgs e) {
            // The current culture's separator is appended, so the parse in MyButtonStart_Click,
            // which uses the same culture, accepts it; only an empty box is refused.
            if(doseTextBox.Text == string.Empty) {
                MessageBox.Show("Ошибка");
            }
            else doseTextBox.Text += CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }

        private void ButtonC_Click(object sender, RoutedEventArgs e) {
            // Resets to 0 rather than empty, so the next digit replaces it through DigitFilling.
            doseTextBox.Text = "0";
        }



        //Clearing the dose hint on click
        private void doseTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Removes the hint on the first click so typing starts from an empty box.
            if(doseTextBox.Text == "Ввод дозы")
                doseTextBox.Clear();
        }

        //Button for opening port
        private void connectButton_Click(object sender, RoutedEventArgs e) {
            // Opening takes the name and baud rate from the combo boxes and builds a status
            // request before starting the timer; Timer_Tick reads command on its first tick, so
            // that request must exist by then.
            if(!port.IsOpen) {
                //Port init
                if(PortComboBox.SelectedItem == null) {
                    MessageBox.Show("Не удалось выполнить подключение");
                    return;
                }
                port.PortName = PortComboBox.SelectedItem.ToString();
                port.BaudRate = int.Parse(SpeedComboBox.Text);
                //Trying to open serialport
                try {
                    port.Open();
                    connectButton.Content = "Отключить";
                    StatusPortion(Convert.ToByte(adresBox.Text));
                    timer.Start();
                }
                catch(InvalidOperationException) {
                    MessageBox.Show("Не удалось выполнить подключение");
                }
                //The port is busy or missing
                catch(UnauthorizedAccessException) {
                    MessageBox.Show("Не удалось выполнить подключение");
                }
                catch(IOException) {
                    MessageBox.Show("Не удалось выполнить подключение");
                }


            }
            else {
                //Trying to close serialport
                try {
                    port.Close();
                    connectButton.Content = "Подключить";
                    // Stopping the timer together with the close keeps Timer_Tick from reaching
                    // its closed-port branch and its message box.
                    timer.Stop();
                    director.isAnswered = false;
                }
                catch(InvalidOperationException) {
                    MessageBox.Show("Не удалось выполнить отключение");
                }
            }
        }

        //The state machine that discribes the transition beetwen the states of actions

        //Button for starting pouring.
        private void MyButtonStart_Click(object sender, RoutedEventArgs e) {
            // Unparsable or negative text is refused, but a dose of 0 is accepted.
            if(!port.IsOpen) {
                MessageBox.Show("Отсутствует соединение");
            }
            else
            if(!Double.TryParse(doseTextBox.Text, out double doseValue) || doseValue < 0) {
                MessageBox.Show("Введите порцию");
            }
            else {
                // START with POURING lets Timer_Tick refresh the counters and end the pour through
                // stall detection.
                director.dose = Convert.ToDouble(doseTextBox.Text);
                StartPortion(director.dose, Convert.ToByte(adresBox.Text));
                director.conf = State.Configuration.START;
                director.kind = State.Type.POURING;
            }
        }

        //Button versus stoping
        private void MyButtonStop_Click(object sender, RoutedEventArgs e) {
            if(!port.IsOpen) {
                MessageBox.Show("Отсутствует соединение");
            }
            else {

                // Local state ends at once, without waiting for the device to confirm.
                StopPortion(Convert.ToByte(adresBox.Text));

                director.conf = State.Configuration.STOP;
                director.kind = State.Type.NONE;
            }
        }

        //Button versus pausing
        private void MyButtonPause_Click(object sender, RoutedEventArgs e) {
            if(!port.IsOpen) {
                MessageBox.Show("Отсутствует соединение");
            }
            else {

                // From any state other than PAUSE, including STOP, this pauses; from PAUSE it
                // resumes with START, and stall detection continues with its counter where it
                // stopped.
                if(director.conf != State.Configuration.PAUSE) {
                    PausePortion(Convert.ToByte(adresBox.Text));

                    director.conf = State.Configuration.PAUSE;
                }
                else {
                    ContinuePortion(Convert.ToByte(adresBox.Text));

                    director.conf = State.Configuration.START;
                }

            }
        }







        private void doseTextBox_PreviewKeyUp(object sender, KeyEventArgs e) {

        }

        private void startTaringButton_Click(object sender, RoutedEventArgs e) {
            if(!port.IsOpen) {
                MessageBox.Show("Отсутствует соединение");
            }
            else if(!Int32.TryParse(pauseBox.Text, out _) || !Double.TryParse(portionBox.Text, out double portionValue) || portionValue <= 0 || !Int32.TryParse(sizeBox.Text, out _)) {
                MessageBox.Show("Введите данные для тарировки");
            }
            else {

                //Минимальное время ожидания 10 секунд
                if(Convert.ToInt32(pauseBox.Text) < 10) {
                    MessageBox.Show("Минимальное время паузы составляет 10 секунд" );
                }
                //Величина порции не должна превышать объём бака
                else if(Convert.ToDouble(sizeBox.Text) < Convert.ToDouble(portionBox.Text)) {
                    MessageBox.Show("Введены некорректные данные. Величина порции не может превышать объём бака");
                }
                else {
                    // Each taring starts with a new Tarirovka, dropping the previous table, so
                    // results must be saved before starting again.
                    tarir = new Tarirovka();
                    //Taking the sensors already ticked
                    CheckBox_DUT1_Checked(null, null);
                    CheckBox_DUT2_Checked(null, null);
                    CheckBox_DUT3_Checked(null, null);
                    CheckBox_DUT4_Checked(null, null);

                    //User data entry
                    tarir.pause = Int32.Parse(pauseBox.Text);
                    tarir.portion = Double.Parse(portionBox.Text);
                    tarir.size = Int32.Parse(sizeBox.Text);

                    // The number of portions is fixed here from tank size and portion size, and
                    // the taring branch ends the workflow when the recorded count reaches it.
                    tarir.pouringItterationAll = tarir.ItterationCalculate(tarir.size, tarir.portion);

                    //Starting portion according to user's date
                    director.dose = tarir.DoseCalculation(tarir.size, tarir.portionSum);

                    // The pour baselines are reset, as between portions, so an earlier pour's
                    // final volume is not subtracted from the first delta.
                    director.pouringDelta = 0;
                    director.pouring = 0;
                    director.prevPouring = 0;
                    StartPortion(director.dose, Convert.ToByte(adresBox.Text));

                    // TARING with START hands control to Timer_Tick: stall detection ends each
                    // portion, and the taring branch records it and starts the next.
                    director.conf = State.Configuration.START;
                    director.kind = State.Type.TARING;
                }
            }
        }

        //Stopping tarirovka proccess
        private void stopTaringButton_Click(object sender, RoutedEventArgs e) {
            if(!port.IsOpen) {
                MessageBox.Show("Отсутствует соединение");
            }
            else {
                // A stop frame is built only while a portion runs or is paused; kind NONE then
                // ends the workflow in either case.
                if(director.conf != State.Configuration.STOP) {
                    StopPortion(Convert.ToByte(adresBox.Text));
                    director.conf = State.Configuration.STOP;
                }
                director.kind = State.Type.NONE;
            }
        }










        private void portionBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if(portionBox.Text == "Порция, литры")
                portionBox.Clear();
        }

        private void pauseBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if(pauseBox.Text == "Пауза, сек")
                pauseBox.Clear();
        }

        private void sizeBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if(sizeBox.Text == "Объем бака, литры")
                sizeBox.Clear();
        }

        private void saveTaringButton_Click(object sender, RoutedEventArgs e) {
            // The hint texts count as empty, because the three values form the file names.
            if(driverTextBox.Text == string.Empty ||
                driverTextBox.Text == "Транс.средс" ||
                companyTextBox.Text == string.Empty ||
                companyTextBox.Text == "Компания" ||
                workerTextBox.Text == string.Empty ||
                workerTextBox.Text == "Монтажник") {
                MessageBox.Show("Заполните поля Монтажник, Транспортное средство, Компания");
            }
            else if(tarir == null) {
                MessageBox.Show("Произведите тарировку!");
            }

            else if(tarir.tableDuts == null) {
                MessageBox.Show("Нет тарировочных данных");
            }
             
            else {
                // saveFlag records whether any selected sensor produced a file.
                bool saveFlag = false;
                for(int i = 0; i < 4; i++) {
                    if(tarir.dutChoice[i] == true) {
                        
                        int j = i + 1;
                        // The path is relative, so each file is created in the process's current
                        // directory, named from vehicle, company and installer joined by
                        // underscores, plus the sensor number 1 to 4.
                        string path = this.driverTextBox.Text + "_" + this.companyTextBox.Text + 
                                            "_" + this.workerTextBox.Text + "_ДУТ" + j.ToString() + ".txt";

                        StreamWriter sw;
                        try {
                            sw = new StreamWriter(path);
                        }
                        catch(IOException) {
                            MessageBox.Show("Не удалось сохранить файл " + path);
                            // A failure ends the whole save, leaving files already written for
                            // lower-numbered sensors in place and showing no success message.
                            return;
                        }
                        catch(UnauthorizedAccessException) {
                            MessageBox.Show("Не удалось сохранить файл " + path);
                            return;
                        }
                        
                        // Each row is written as Fill:reading; with no line breaks, so Fill 10.5
                        // and reading 523 give 10.5:523; in the current culture's number format.
                        for(int k = 0; k < tarir.tableDuts.Count; k++) {
                            switch(i) {
                                case 0:
                                    sw.Write(tarir.tableDuts[k].Fill.ToString() + ":" + tarir.tableDuts[k].DUT1.ToString() + ";");
                                    break;
                                case 1:
                                    sw.Write(tarir.tableDuts[k].Fill.ToString() + ":" + tarir.tableDuts[k].DUT2.ToString() + ";");
                                    break;
                                case 2:
                                    sw.Write(tarir.tableDuts[k].Fill.ToString() + ":" + tarir.tableDuts[k].DUT3.ToString() + ";");
                                    break;
                                case 3:
                                    sw.Write(tarir.tableDuts[k].Fill.ToString() + ":" + tarir.tableDuts[k].DUT4.ToString() + ";");
                                    break;
                                default:
                                    break;
                            }
                        }
                        //Saving
                        sw.Close();
                        saveFlag = true;
                    }
                }

                if(!saveFlag) {
                    MessageBox.Show("Не выбраны ДУТы для сохранения тарировки");
                }
                else
                    MessageBox.Show("Тарировка успешно сохранена");
                
            }
        }

        //Events versus checkboxes for choosing the track for the current tarirovka
        private void CheckBox_DUT1_Checked(object sender, RoutedEventArgs e) {
            // Before a taring starts there is no Tarirovka; startTaringButton_Click takes the
            // current checkbox states when it creates one.
            if(tarir == null)
                return;
            if(CheckBox_DUT1.IsChecked == true)
                tarir.dutChoice[0] = true;
            else
                tarir.dutChoice[0] = false;
        }

        /// <summary>
        /// Same as the first handler, for slot 1 of dutChoice; the next two handlers cover slots 2
        /// and 3.
        /// </summary>
        private void CheckBox_DUT2_Checked(object sender, RoutedEventArgs e) {
            if(tarir == null)
                return;
            if(CheckBox_DUT2.IsChecked == true)
                tarir.dutChoice[1] = true;
            else
                tarir.dutChoice[1] = false;
        }

        private void CheckBox_DUT3_Checked(object sender, RoutedEventArgs e) {
            if(tarir == null)
                return;
            if(CheckBox_DUT3.IsChecked == true)
                tarir.dutChoice[2] = true;
            else
                tarir.dutChoice[2] = false;
        }

        private void CheckBox_DUT4_Checked(object sender, RoutedEventArgs e) {
            if(tarir == null)
                return;
            if(CheckBox_DUT4.IsChecked == true)
                tarir.dutChoice[3] = true;
            else
                tarir.dutChoice[3] = false;
        }
    }
}

using ConnectIO.Plugins;
using System;
using System.IO.Ports;
using System.Text.RegularExpressions;



namespace ArduinoAnalog 
{
    /// <summary>
    /// Node that talks to the board over one serial port, writes six digital and six analog inputs,
    /// and reads back four digital outputs and two PWM outputs every async cycle. The port is built
    /// lazily in UpdateAsync and torn down whenever a check or an exchange fails.
    /// </summary>
    [Category("Arduino UNO")]
    [Name("Arduino_UNO_Analog")]
    [Documentation("Arduino_UNO_Digit_Analog.txt")]
    public class ArduinoUNODigitAnalog : CustomNodeAsync
    {
       

        // NODE SERIAL PORT OBJECT DESCRIPTION
        SerialPort ArduinoSp;

        // NODE SOCKETS DECLARATION
        SocketBitInput SwitchOn;                                // socket for turning on the node
        SocketBitInput[] DigitInputs;                           // socket for digit input REF. 
        SocketBitOutput[] DigitOutputs;                         // socket for digit output REF.
        SocketBitOutput Connected;                              // socket for OUT (response) REF.
        SocketFloatOutput[] AnalogOutputs;                      // 2 floating outputs PWM
        SocketStringInput PortArduino;                          // socket for PORT NAME REF: "COM5"
        SocketFloatInput[] FloatInputs;                         // array of 6 analog inputs (0 - 5 V mapped to 0 @ 1023)


        string cmd;                                             // variable for saving the command that will be sent


        /// <summary>
        /// Method that check connection between ConnextIO and Arduino UNO.
        /// </summary>
        /// <returns>Bool of the connection</returns>
        public bool CheckConnection()
        {
            try
            {
                // This 100 ms timeout stays set on the port, so it also bounds every ReadLine in
                // Communicate. A late reply throws TimeoutException, which UpdateAsync catches by
                // tearing the port down.
                ArduinoSp.ReadTimeout = 100;                                                  // timeout for resending command
                ArduinoSp.WriteLine("<Echo|" + "1" + ">");                                    // send echo 1 
                string answer= ArduinoSp.ReadLine();   
                // ReadLine splits on "\n" only, so a reply ending in "\r\n" keeps its "\r". The
                // echo must therefore be exactly "1\r". Any other text, or a timeout, counts as no
                // connection.
                if (answer == "1\r")
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Method for communication with Arduino Uno via serial port in COM.
        /// </summary>
        public void Communicate()
        {
            int value;                                                          // value of incoming analog PWM 
            // Input commands are write-only. No reply is read for them, so the board must not
            // answer these or the output reads below would pick up the wrong lines.
            foreach (SocketBitInput digit in DigitInputs)
            {
                // Takes the first run of digits in the label, so "IN - 13" sends pin 13.
                // Int32.Parse throws if the label has no digits.
                int number = Int32.Parse(Regex.Match(digit.Label, @"\d+").Value);  // parse the xx
                cmd = "<ConnectIODigitalInput" + "|" + number + "|" + (digit.Value? 1: 0) + ">";// sending the digit command 
                ArduinoSp.WriteLine(cmd);                                                               // write the command
                
            }

            value= 0;
            foreach (SocketFloatInput analog in FloatInputs)
            {
                // Scales volts to a 0..1023 count. For example, 2.5 V gives 511.5, and
                // Math.Round's default to-even rounding makes that 512. 5 V gives 1023. 6 V gives
                // 1227.6, which the clamp below cuts to 1023, and negative volts become 0.
                value = (int)Math.Round((analog.Value *1023f/5f),0); // conversion from 5 V floating in REF for the Pin @ to 0 @1023
                if (value > 1023)                                     // if is out of the max range
                {
                    value = 1023;                                     // set max boundery
                }
                if (value < 0)                                        // if negetive
                {
                    value = 0;                                        // set min boundery
                }
                // The analog command carries the whole label ("A0".."A5") rather than a parsed
                // number, unlike the digital commands.
                cmd = "<ConnectIOAnalogInput" + "|" + analog.Label + "|" + value + ">"; // create the cmd for the analog REF to Analog input pin @
                ArduinoSp.WriteLine(cmd);                               // sending the command 
            }
            

            foreach (SocketBitOutput digit in DigitOutputs)
                {
                    int number = Int32.Parse(Regex.Match(digit.Label, @"\d+").Value);       // parse the xx
                    cmd = "<ConnectIODigitalOutput" + "|" + number.ToString() + ">";              // sending the digit command 
                    ArduinoSp.WriteLine(cmd);                                                     // write the command

                    // Each output command expects exactly one reply line, read before the next
                    // command is sent, so replies are matched to pins purely by order. Only "1\r"
                    // sets the output true. Anything else sets it false.
                    string answer = ArduinoSp.ReadLine();       // waiting for value @@
                    digit.Value = answer == "1\r";         // check the answer from the arduino and set it to the digit out
                }
            

            foreach (SocketFloatOutput analog in AnalogOutputs)
            {

                // Labels are "(PWM) OUT - 5" and "(PWM) OUT - 6". The first digit run is the pin
                // number.
                int number = Int32.Parse(Regex.Match(analog.Label, @"\d+").Value);       // parse the xx (analog output pin no)
                cmd = "<ConnectIOAnalogOutput" + "|" + number.ToString() + ">";         // sending the analog command 
                ArduinoSp.WriteLine(cmd);                                               // write the command
                
                string answer = ArduinoSp.ReadLine();                                   // read the result
                // Scales a 0..255 PWM count to volts. For example, 255 gives 5.0 V and 128 gives
                // about 2.51 V. float.Parse accepts the trailing "\r" as white space but throws on
                // non-numeric text, which ends the exchange through the caller's catch.
                analog.Value = float.Parse(answer) * 5.0f / 255f;                       // rasterize the value to Volts (5V)
            }

           

        }
        /// <summary>
        /// Method that resets all output sockets to false / 0
        /// </summary>
        public void StopPins()
        {
            // Only the socket values are cleared. Nothing is sent to the board.
            foreach (SocketBitOutput digit in DigitOutputs)
            {
                digit.Value = false;
            }
            foreach (SocketFloatOutput analog in AnalogOutputs)
            {
                analog.Value = 0;
            }
        }

        public override void Initialize()
        {
            
            cmd = "";                                                      // init cmd string
            DigitInputs = new SocketBitInput[6];                           // 6 bit input from Connect IO to Arduino
            FloatInputs = new SocketFloatInput[6];                         // 6 analog inputs

            DigitOutputs = new SocketBitOutput[4];                           // 4 bit output sockets
            AnalogOutputs = new SocketFloatOutput[2];                        // 2 analog outpus from PWM 

            SwitchOn = CreateSocketBitInput("SWITCH ON");                                 // switch to run/stop the program
            Connected = CreateSocketBitOutput("CONNECTED");                               // connected to arduino @T/@F

            // serial port is created later in UpdateAsync
            ArduinoSp = null;
            
           

            //creating analog input sockets and set the labels with pin number 
            FloatInputs[0] = CreateSocketFloatInput("A0");
            FloatInputs[1] = CreateSocketFloatInput("A1");
            FloatInputs[2] = CreateSocketFloatInput("A2");
            FloatInputs[3] = CreateSocketFloatInput("A3");
            FloatInputs[4] = CreateSocketFloatInput("A4");
            FloatInputs[5] = CreateSocketFloatInput("A5");
            

            //creating 6 input bit sockets and set the labels with pin number
            DigitInputs[0] = CreateSocketBitInput("IN - 13");
            DigitInputs[1] = CreateSocketBitInput("IN - 12");
            DigitInputs[2] = CreateSocketBitInput("IN - 11");
            DigitInputs[3] = CreateSocketBitInput("IN - 10");
            DigitInputs[4] = CreateSocketBitInput("IN - 9");
            DigitInputs[5] = CreateSocketBitInput("IN - 8");
            

            // creating RS-232 port string socket for PORT SELECTION
            PortArduino = CreateSocketStringInput("PORT (COM256 by def.)");

            // creating output sockets 2-4 and set the labels with pin number
            for (int i = 0; i < 3; i++)
            {
                // Fills indexes 0..2 with pins 2, 3 and 4. Index 3 is set to pin 7 after the PWM
                // sockets, so outputs are read in the order 2, 3, 4, 7.
                DigitOutputs[i] = CreateSocketBitOutput("OUT - " + (i+2)); // i+2 ->0 +2
            }
            // creating PWM analog outputs at 5-6 sockets 
            for (int i = 0; i < 2; i++)
            {
                // PWM sockets are pins 5 and 6.
                AnalogOutputs[i] = CreateSocketFloatOutput("(PWM) OUT - " + (i + 5));
            }

            // creating pin number 7 socket and set the label
            DigitOutputs[3] = CreateSocketBitOutput("OUT - " + "7");
        }



        public override void Update(long cycleTime)
        {
            try
            {
                // While the switch is unlinked, Update neither starts nor stops the node.
                if (SwitchOn.IsLinked)                  // if socket is linked with another pin
                {
                    // Start is only called on the first true value after stopping. A switch held
                    // true does nothing further.
                    if (SwitchOn.Value && !IsRunning)   // if it gets a true value start the service
                    {

                        Start();
                    }
                    else if (!SwitchOn.Value)           // stop the service
                    {

                        Stop();                         // stop socket recieving values
                       
                        if (ArduinoSp != null)          // if port is not null (not init)
                        {
                            if (ArduinoSp.IsOpen)       // if port is open
                            {
                                // Outputs are zeroed before the port closes, so downstream nodes
                                // do not keep the last values read.
                                StopPins();             // reset the output sockets
                                ArduinoSp.Close();      // closing port
                            }
                            ArduinoSp.Dispose();        // disposing the port
                            // Setting the port to null makes the next UpdateAsync cycle build and
                            // open a fresh port.
                            ArduinoSp = null;           // return to init state
                        }

                        Connected.Value = false;        // write out information abpout connection status             
                    }
                }
            }
            catch (Exception)                           // closing the port failed: drop it, a new one is opened later
            {
                Connected.Value = false;
                ArduinoSp = null;
            }
        }

        public override void UpdateAsync(long cycleTime)
        { 
            try
            { 
                // The port is only created when none exists. The name comes from the PORT socket
                // if it is linked, otherwise it is "COM256".
                if (ArduinoSp == null)                                                                          // if node is at init state
                {
                    string portName = "COM256";                                                                 // FULL DEFAULT PORT NO 
                    if (PortArduino.IsLinked)                                                                   // if port connected with another pin
                    {                                                            
                        portName = PortArduino.Value;                                                           // parse the port COM x
                    }
                                
                    ArduinoSp = new SerialPort(portName, 
                                        9600, 
                                        Parity.None, 
                                        8, 
                                        StopBits.One);                                               // init port with parameters including parsed portname
                    // Open throws if the port name does not exist or the port is busy. The catch
                    // below then disposes the port and the next cycle tries again.
                    ArduinoSp.Open();                                                                           // OPEN the port


                }
               
                // The echo is repeated every cycle before any data is exchanged, so a lost board
                // is noticed within one cycle.
                if(CheckConnection())                                                                           // if there is connection
                {
                    Communicate();                                                                              // communicate with Arduino via port
                      
                    Connected.Value = true;                                                                     // show the output
                }
                else
                {
                    Connected.Value = false;                                                                    // if connection was disrupted
                    // A failed echo always drops the port, so reconnection goes through a fresh
                    // Open on the next cycle.
                    if (ArduinoSp.IsOpen)                                                                       // if port is still open 
                    {
                        StopPins();                                                                             // reset the output sockets
                        ArduinoSp.Close();                                                                      // close the port
                    }
                    ArduinoSp.Dispose();                                                                        // dispose the port
                    ArduinoSp = null;                                                                           // set port to init stage
                }
            }
            catch (Exception)                                                                                   // error if port wasn't parsed/correct
            {
                // Any exception ends up here, including failed parsing, timeouts and failed Open.
                // The port may be null if the constructor itself threw.
                Connected.Value = false;                                                                        // connection lost
                if (ArduinoSp != null)                                                                          // port may not have been created
                {
                    if (ArduinoSp.IsOpen)                                                                       // if port is still open 
                    {
                        StopPins();                                                                             // reset the output sockets
                        ArduinoSp.Close();                                                                      // close the port
                    }
                    ArduinoSp.Dispose();                                                                        // dispose the port'
                    ArduinoSp = null;                                                                           // set port to init stage
                }
             
            }
           
        }

        /// <summary>
        /// Releases the port so the next cycle reopens it.
        /// </summary>
        public override void Reset()                                                                            // if port was restarted, then closing the port
        {
            if (ArduinoSp != null)                                                                              // if node is not at init state
            {
                if (ArduinoSp.IsOpen)                                                                           // if port is still open 
                {
                    StopPins();                                                                                 // reset the output sockets
                    ArduinoSp.Close();                                                                          // close the port
                }
                ArduinoSp.Dispose();                                                                            // dispose the port'
                ArduinoSp = null;
            }

        }

        /// <summary>
        /// Releases the port when the node is removed, with outputs zeroed first.
        /// </summary>
        public override void Destroy()                                                                          // if node closed, then closing the port
        {
            if (ArduinoSp != null)                                                                              // if node is not at init state
            {
                if (ArduinoSp.IsOpen)                                                                           // if port is still open 
                {
                    StopPins();                                                                                 // reset the output sockets
                    ArduinoSp.Close();                                                                          // close the port
                }
                ArduinoSp.Dispose();                                                                            // dispose the port'
                ArduinoSp = null;
            }
        }

    }
}

/*
 * Drives a relay on a serial port from the command line: the first argument picks on, off or a
 * timed toggle, the second names the port. The fixed four-byte frames below are written over an
 * 8N1 link at 9600 baud, and the exit code reports the outcome.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace UsbRelay
{
    class Program
    {
        /// <summary>
        /// Frame written to switch the relay on; b_off below switches it off.
        /// </summary>
        static byte[] b_on = {0xA0, 0x01, 0x01, 0xA2};
        static byte[] b_off = { 0xA0, 0x01, 0x00, 0xA1 };
        static void Main(string[] args)
        {
            // Exit ends the process here, so the args indexing below only runs with exactly two
            // arguments.
            if (args == null || args.Length != 2)
            {
                Console.Error.WriteLine("Contoso Labs");
                Console.Error.WriteLine("UsbRelay requires value and COM Port name");
                Console.Error.WriteLine("UsbRelay usage samples: ");
                Console.Error.WriteLine("UsbRelay OFF COM5");
                Console.Error.WriteLine("UsbRelay ON COM5");
                Environment.Exit(-1);
            }
            bool state = false;
            bool toggle = false;
            // Lowercasing makes "ON", "On" and "on" all match.
            switch (args[0].ToLower())
            {
                case "off":
                    break;
                case "on":
                    state = true;
                    break;
                case "tog":
                    toggle = true;
                    break;
                default:
                    Console.Error.WriteLine(args[0] + " is not a valid value");
                    Environment.Exit(-1);
                    break;
            }
            string port = args[1].Trim();
            try
            {
                // The using block disposes the port even if Open or Write throws.
                using (SerialPort serialPort = new SerialPort(port, 9600, Parity.None, 8, StopBits.One))
                {
                    serialPort.Open();
                    // Toggle writes off, waits 50 ms, writes on, holds one second, then writes
                    // off, so the relay ends off.
                    if (toggle)
                    {
                        serialPort.Write(b_off, 0, b_off.Length);
                        Thread.Sleep(50);
                        serialPort.Write(b_on, 0, b_on.Length);
                        Thread.Sleep(1000);
                        serialPort.Write(b_off, 0, b_off.Length);
                        Console.WriteLine("Relay on " + args[1] + " toggled");
                    }
                    else
                    {
                        if (state)
                        {
                            serialPort.Write(b_on, 0, b_on.Length);
                        }
                        else
                        {
                            serialPort.Write(b_off, 0, b_off.Length);
                        }
                        Console.WriteLine("Relay on " + args[1]+" set "+args[0]);
                    }
                    serialPort.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception from opening or writing lands here and exits with -2.
                Console.Error.WriteLine(args[1] + " is not a valid COM PORT: "+ex.Message);
                Environment.Exit(-2);
            }
            // Reached only after the frames were written.
            Environment.Exit(1);
        }
    }
}

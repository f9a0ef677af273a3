/*
 * Loads a track file of keyframe timings and up to 24 servo position lists, optionally opens the
 * wave file it names, and replays the positions to a Pololu Usc controller from a Windows Forms
 * timer. Track1Btn_Click fills the shared lists and sets the timer interval. TestTrack1Btn_Click
 * and Loop1Btn_Click reset the cursor fields TimeTracker and Steps, start the audio if it is
 * linked, and enable the timer. timer1_Tick then sends one keyframe per servo per step and
 * advances the cursor, rewinding at the end when looping. The controller is opened lazily on a
 * tick by matching the serial number in SerialNumtextBox, and only ExitBtn_Click closes it. The
 * hidden AudioChk check box is the flag that every path reads to know whether a wave is loaded and
 * linked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using Pololu.UsbWrapper;
using Pololu.Usc;

namespace ServoScribePlayer
{
    public partial class ServoscribePlayer : Form
    {
        /// <summary>
        /// Keyframe timings read from the file's first data block. Its Count sets how many
        /// keyframes a pass has, since Steps starts from it. With audio linked, entry i is the
        /// reader position the audio must pass before keyframe i is sent.
        /// </summary>
        List<int> WaveTime0 = new List<int>();

        /// <summary>
        /// Per-servo keyframe positions, one list per controller channel 0 to 23, each filled from
        /// its own block of the file. A list may be shorter than WaveTime0 or empty: an empty list
        /// sends nothing on its channel, and a short one keeps resending its last sent entry once
        /// it runs out.
        /// </summary>
        List<int> Servo0Pos = new List<int>();
        List<int> Servo1Pos = new List<int>();
        List<int> Servo2Pos = new List<int>();
        List<int> Servo3Pos = new List<int>();
        List<int> Servo4Pos = new List<int>();
        List<int> Servo5Pos = new List<int>();
        List<int> Servo6Pos = new List<int>();
        List<int> Servo7Pos = new List<int>();
        List<int> Servo8Pos = new List<int>();
        List<int> Servo9Pos = new List<int>();
        List<int> Servo10Pos = new List<int>();
        List<int> Servo11Pos = new List<int>();
        List<int> Servo12Pos = new List<int>();
        List<int> Servo13Pos = new List<int>();
        List<int> Servo14Pos = new List<int>();
        List<int> Servo15Pos = new List<int>();
        List<int> Servo16Pos = new List<int>();
        List<int> Servo17Pos = new List<int>();
        List<int> Servo18Pos = new List<int>();
        List<int> Servo19Pos = new List<int>();
        List<int> Servo20Pos = new List<int>();
        List<int> Servo21Pos = new List<int>();
        List<int> Servo22Pos = new List<int>();
        List<int> Servo23Pos = new List<int>();

        /// <summary>
        /// First line of the track file. The exact text No Path means the track has no audio; any
        /// other text is opened as a wave file.
        /// </summary>
        string WavePath;
        /// <summary>
        /// Full path of the loaded track, shown in Track1Lbl; nothing else reads it.
        /// </summary>
        string TrackPath;
        /// <summary>
        /// True for a Loop 1 run and false for Test Play 1; timer1_Tick checks it when Steps
        /// reaches zero to decide whether to rewind and start over.
        /// </summary>
        bool loop1;

        /// <summary>
        /// Index of the next keyframe to send. The play, loop and stop buttons and the loop
        /// wraparound reset it to 0, and it advances once per sent keyframe.
        /// </summary>
        int TimeTracker;
        /// <summary>
        /// Keyframes left in the current pass, counting down from WaveTime0.Count; nothing is sent
        /// while it is zero or less.
        /// </summary>
        int Steps;
        /// <summary>
        /// Reader position taken on the latest tick with audio linked, compared against WaveTime0
        /// to gate the next keyframe.
        /// </summary>
        int WavePosition;
        /// <summary>
        /// For each servo, the last index that was in range and sent; once TimeTracker runs past
        /// that servo's list, the tick resends the entry at this index.
        /// </summary>
        int Pos0Hold, Pos1Hold, Pos2Hold, Pos3Hold, Pos4Hold, Pos5Hold, Pos6Hold, Pos7Hold, Pos8Hold, Pos9Hold, Pos10Hold, Pos11Hold, Pos12Hold, Pos13Hold, Pos14Hold, Pos15Hold, Pos16Hold, Pos17Hold, Pos18Hold, Pos19Hold, Pos20Hold;
        int Pos21Hold, Pos22Hold, Pos23Hold;
        /// <summary>
        /// Last value sent to each channel; each is set just before its setTarget call.
        /// </summary>
        int Position0, Position1, Position2, Position3, Position4, Position5, Position6, Position7, Position8, Position9, Position10, Position11, Position12, Position13, Position14, Position15, Position16, Position17, Position18, Position19, Position20;
        int Position21, Position22, Position23;

        /// <summary>
        /// Reader for the track's wave file. Its Position is both what the tick compares against
        /// WaveTime0 and what the play, loop and stop paths rewind. It is null when no audio is
        /// loaded.
        /// </summary>
        NAudio.Wave.WaveFileReader TheWave = null;
        /// <summary>
        /// Output device that plays the reader through a WaveChannel32; it is created and disposed
        /// together with TheWave.
        /// </summary>
        NAudio.Wave.DirectSoundOut OutputWave = null;

        /// <summary>
        /// Open controller connection, or null until a tick finds a device whose serial number
        /// matches SerialNumtextBox. Only TryToDisconnect or a failed reconnect sets it back to
        /// null.
        /// </summary>
        Pololu.Usc.Usc usc;

        public ServoscribePlayer()
        {
            // Creates the controls and wires every button, the menu item, the timer tick and the
            // Load event to the handlers in this class.
            InitializeComponent();
        }

        /// <summary>
        /// Fills in the serial number of the first connected device so the first tick can connect
        /// without typing. With no device attached, the box gets focus so the user can enter one.
        /// When several devices are attached, only the first is offered.
        /// </summary>
        private void ServoscribePlayer_Load(object sender, EventArgs e)
        {
            List<DeviceListItem> list = Pololu.Usc.Usc.getConnectedDevices();
            if (list.Count > 0)
                SerialNumtextBox.Text = list[0].serialNumber;
            else
                SerialNumtextBox.Focus();
        }

        /// <summary>
        /// Loads a track file into the shared lists. The file is read line by line in a fixed
        /// layout: wave path, timer interval in milliseconds, 48 ignored lines, one header line,
        /// the timing count and that many timings, then for each servo 0 to 23 two ignored lines, a
        /// count and that many positions. A line that fails to parse throws out of this method,
        /// leaving the lists partly filled and the timer off.
        /// </summary>
        private void Track1Btn_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "ServoScribe files (*.ssf)|*.ssf";
            dialog.FilterIndex = 2;
            dialog.RestoreDirectory = true;

            // Cancelling the dialog leaves the current track, lists and audio untouched.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                {
                    // The new track replaces the old one: the timer is stopped so no tick indexes the
                    // lists or touches the wave while the old audio is released and the lists emptied.
                    timer1.Enabled = false;
                    DisposeWave();
                    foreach (List<int> list in new[] { WaveTime0, Servo0Pos, Servo1Pos, Servo2Pos, Servo3Pos, Servo4Pos,
                        Servo5Pos, Servo6Pos, Servo7Pos, Servo8Pos, Servo9Pos, Servo10Pos, Servo11Pos, Servo12Pos, Servo13Pos,
                        Servo14Pos, Servo15Pos, Servo16Pos, Servo17Pos, Servo18Pos, Servo19Pos, Servo20Pos, Servo21Pos,
                        Servo22Pos, Servo23Pos })
                        list.Clear();
                    // The label is updated before the file is read, so it shows the new path even
                    // if parsing later fails.
                    TrackPath = Path.GetFullPath(dialog.FileName);
                    Track1Lbl.Text = TrackPath;
                    using (StreamReader file = new StreamReader(dialog.FileName))
                    {
                       // Cleared first so that, if reading fails partway, audio stays unlinked; it
                       // is checked again only when a wave is opened below.
                       AudioChk.Checked = false;
                      WavePath = file.ReadLine();
                      string line1;
                        string line = file.ReadLine();
                        // Convert.ToInt16 limits the interval to 32767. A value below 1 makes the
                        // Timer.Interval setter throw, and non-numeric text throws
                        // FormatException.
                        timer1.Interval = Convert.ToInt16(line);

                        // Skip over the junk data
                        for (int i = 0; i < 48; i++)
                            file.ReadLine();

                        // Skip over Wave Data Track Header
                        line1 = file.ReadLine();

                        // Get the number of data bytes to read
                        // Read the data 
                        line1 = file.ReadLine();
                        // This count decides how many timing lines follow. ReadLine returns null
                        // at end of file and Convert.ToInt16 turns null into 0, so a file that
                        // stops early yields empty lists for the rest instead of throwing.
                        int size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            // Timing values are byte offsets into the wave data, so they are
                            // parsed as Int32.
                            WaveTime0.Add(Convert.ToInt32(line)); // loops will be identical in size
                        }

                        // Read header for servo 0
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        // The third line of each servo block is its entry count; the two lines
                        // read before it are discarded. The same pattern repeats for servos 1 to
                        // 23.
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            // Positions are parsed as Int16, so values above 32767 throw
                            // OverflowException. Negative values load here but make
                            // Convert.ToUInt16 throw when the tick sends them.
                            Servo0Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 1
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo1Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 2
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo2Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 3
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo3Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 4
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo4Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 5
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo5Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 6
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo6Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 7
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo7Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 8
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo8Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 9
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo9Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 10
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);
                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo10Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 11
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo11Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 12
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo12Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 13
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);
                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo13Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 14
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo14Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 15
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo15Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 16
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo16Pos.Add(Convert.ToInt16(line));
                        }
                        // Read header for servo 17
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo17Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 18
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo18Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 19
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo19Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 20
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo20Pos.Add(Convert.ToInt16(line)); 
                        }
                        // Read header for servo 21
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo21Pos.Add(Convert.ToInt16(line));
                        }
                        // Read header for servo 22
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            Servo22Pos.Add(Convert.ToInt16(line));
                        }
                        // Read header for servo 23
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        line1 = file.ReadLine();
                        size = Convert.ToInt16(line1);

                        for (int i = 0; i < size; i++)
                        {
                            line = file.ReadLine();
                            // Servo 23 is the last block read; any lines after it are ignored, and
                            // the using block closes the file before the audio is opened.
                            Servo23Pos.Add(Convert.ToInt16(line)); 
                        }
                    }
                    // Only the exact, case-sensitive text No Path skips audio; any other first
                    // line is passed to WaveFileReader as a path.
                    if (WavePath != "No Path")
                    {
                        // The hidden check box becomes the audio-linked flag that the play, loop,
                        // stop, exit and tick paths all read.
                        AudioChk.Checked = true;
                        TheWave = new NAudio.Wave.WaveFileReader(WavePath);
                        // The output is only initialized here; playback starts when Test Play 1 or
                        // Loop 1 is pressed.
                        OutputWave = new NAudio.Wave.DirectSoundOut();
                        OutputWave.Init(new NAudio.Wave.WaveChannel32(TheWave)); // forces the channel wave to be 32 bit float signed
                    }
                }


            }


        }

        /// <summary>
        /// Looks for a connected device whose serial number equals the text box exactly and opens
        /// it. If none matches, usc stays null and nothing is logged, so the next tick simply tries
        /// again. Exceptions from opening the device reach the caller.
        /// </summary>
        private void TryToReconnect()
        {
            List<DeviceListItem> list = Pololu.Usc.Usc.getConnectedDevices();

            foreach (DeviceListItem dev in list)
            {
                if (dev.serialNumber == SerialNumtextBox.Text)
                {
                       usc = new Pololu.Usc.Usc(dev);
                    Log("Connected to #"+SerialNumtextBox.Text+".");
                    return;
                }
            }
        }

        /// <summary>
        /// Closes the controller connection and always leaves usc null. With no connection open it
        /// only logs and returns.
        /// </summary>
        private void TryToDisconnect()
        {
            if (usc == null)
            {
                Log("Connecting stopped.");
                return;
            }

            try
            {
                Log("Disconnecting...");
                usc.Dispose();
            }
            catch (Exception e)
            {
                Log(e);
                Log("Failed to disconnect cleanly.");
            }
            finally
            {
                // The finally block runs after the catch. Because Log replaces the box text, its
                // Disconnected message is what remains shown even when Dispose failed.
                usc = null;
                Log("Disconnected from #" + SerialNumtextBox.Text + ".");
            }
        }
        /// <summary>
        /// Shows only the exception's Message, without its type or stack trace.
        /// </summary>
        private void Log(Exception e)
        {
            Log(e.Message);
        }


        /// <summary>
        /// Only the most recent message is ever visible, because each call replaces what the
        /// previous call wrote.
        /// </summary>
        private void Log(string text)
        {
            LogtextBox.Text = ""; // clear the box before adding new text
            LogtextBox.Text += text;
            // Moving the caret to the end and scrolling to it keeps the end of a long message in
            // view in the single-line box.
            LogtextBox.SelectionStart = LogtextBox.Text.Length;
            LogtextBox.ScrollToCaret();
        }

        /// <summary>
        /// Starts a single pass. The cursor fields are reset, the audio is rewound and started when
        /// linked, and the timer then sends keyframes until Steps reaches zero. Pressing it during
        /// a run restarts from keyframe 0.
        /// </summary>
        private void TestTrack1Btn_Click(object sender, EventArgs e)
        {
            TimeTracker = 0;
            // The pass length comes from the timing list alone. Servo lists of other lengths are
            // padded with their last sent value or cut short by the tick.
            Steps = WaveTime0.Count;
            loop1 = false;
            if (AudioChk.Checked)
            {
                // The reader is rewound first, so the pass starts from the top even after a pass
                // that ran to the end without Stop.
                TheWave.Position = 0;
                OutputWave.Play();
            }

            // The warning is advisory only: the timer is still enabled and the other servos still
            // play.
            if (Servo0Pos.Count == 0)
            {
                MessageBox.Show("Servo 0 must be programmed for the entire synchronization", "Record with no action if not connected or used",
               MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Enabling the timer drives playback. Until a controller is found, ticks only retry
            // the connection, while linked audio keeps playing and keyframes fall behind.
            timer1.Enabled = true;
        }

        /// <summary>
        /// Runs every timer1.Interval milliseconds, which the loaded file sets. Each tick sends at
        /// most one keyframe per servo. With audio linked, the next keyframe goes out only once the
        /// audio reader has moved past its WaveTime0 entry. This keeps servo motion in step with
        /// playback instead of with tick count.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (AudioChk.Checked)
            {
                // This is only refreshed when audio is linked. Without audio, WavePosition is not
                // used: each tick sends the next keyframe.
                WavePosition = (int)TheWave.Position;
            }

           
            // Every tick without a connection repeats the serial-number lookup, so plugging in the
            // device or correcting the serial number during a run takes effect on the next tick.
            if (usc == null)
            {
                try
                {
                    TryToReconnect();
                }
                catch (Exception ex)
                {
                    // Log keeps only the latest message, so the box ends up showing the Failed
                    // connecting line rather than the exception text.
                    Log(ex);
                    Log("Failed connecting to #" + SerialNumtextBox.Text + ".");
                    usc = null;
                }
            }
            // With no controller open yet, nothing is sent and the keyframe waits for a later tick.
            if (usc == null)
                return;

            // The comparison is strict, so a timing of 0 still waits until the reader has moved
            // past 0. Keyframes that fall behind catch up one per tick: with timings 0, 4000, 8000
            // and a first reading of 9000, three successive ticks send keyframes 0, 1 and 2. Once
            // Steps reaches zero in a single pass, the timer keeps ticking but this block is
            // skipped.
            if ((Steps > 0) && (!AudioChk.Checked || WaveTime0[TimeTracker] < WavePosition))
            {
                // Every servo block below follows the same rule. Example: a list with 2 entries in
                // a 5-keyframe pass sends entries 0 and 1 on keyframes 0 and 1, then resends entry
                // 1 on keyframes 2 to 4. Each run starts at TimeTracker 0, where any non-empty
                // list takes the first branch, so the hold index points into the current list
                // before the else branch reads it.
                if (Servo0Pos.Count() != 0)
                {
                    if (Servo0Pos.Count >= (TimeTracker + 1))
                    {
                        Pos0Hold = TimeTracker;
                        Position0 = Servo0Pos[TimeTracker];
                        // Convert.ToUInt16 throws OverflowException on a negative position, which
                        // ends this tick before the later channels are sent.
                        usc.setTarget(0, Convert.ToUInt16(Position0));
                    }
                    else
                    {
                        // TimeTracker is past the end of this list, so the last sent entry is
                        // resent and the servo stays where it stopped.
                        Position0 = Servo0Pos[Pos0Hold];
                        usc.setTarget(0, Convert.ToUInt16(Position0));
                    }

                }
                if (Servo1Pos.Count() != 0)
                {
                    if (Servo1Pos.Count >= (TimeTracker + 1))
                    {
                        Pos1Hold = TimeTracker;
                        Position1 = Servo1Pos[TimeTracker];
                        usc.setTarget(1, Convert.ToUInt16(Position1));
                    }
                    else
                    {
                        Position1 = Servo1Pos[Pos1Hold];
                        usc.setTarget(1, Convert.ToUInt16(Position1));
                    }
                }
                if (Servo2Pos.Count() != 0)
                {
                    if (Servo2Pos.Count >= (TimeTracker + 1))
                    {
                        Pos2Hold = TimeTracker;
                        Position2 = Servo2Pos[TimeTracker];
                        usc.setTarget(2, Convert.ToUInt16(Position2));
                    }
                    else
                    { // hold last value
                        Position2 = Servo2Pos[Pos2Hold];
                        usc.setTarget(2, Convert.ToUInt16(Position2));
                    }
                }
                if (Servo3Pos.Count() != 0)
                {
                    if (Servo3Pos.Count >= (TimeTracker + 1))
                    {
                        Pos3Hold = TimeTracker;
                        Position3 = Servo3Pos[TimeTracker];
                        usc.setTarget(3, Convert.ToUInt16(Position3));
                    }
                    else
                    {
                        Position3 = Servo3Pos[Pos3Hold];
                        usc.setTarget(3, Convert.ToUInt16(Position3));
                    }
                }
                if (Servo4Pos.Count() != 0)
                {
                    if (Servo4Pos.Count >= (TimeTracker + 1))
                    {
                        Pos4Hold = TimeTracker;
                        Position4 = Servo4Pos[TimeTracker];
                        usc.setTarget(4, Convert.ToUInt16(Position4));
                    }
                    else
                    {
                        Position4 = Servo4Pos[Pos4Hold];
                        usc.setTarget(4, Convert.ToUInt16(Position4));
                    }
                }
                if (Servo5Pos.Count() != 0)
                {
                    if (Servo5Pos.Count >= (TimeTracker + 1))
                    {
                        Pos5Hold = TimeTracker;
                        Position5 = Servo5Pos[TimeTracker];
                        usc.setTarget(5, Convert.ToUInt16(Position5));
                    }
                    else
                    {
                        Position5 = Servo5Pos[Pos5Hold];
                        usc.setTarget(5, Convert.ToUInt16(Position5));
                    }
                }
                if (Servo6Pos.Count() != 0)
                {
                    if (Servo6Pos.Count >= (TimeTracker + 1))
                    {
                        Pos6Hold = TimeTracker;
                        Position6 = Servo6Pos[TimeTracker];
                        usc.setTarget(6, Convert.ToUInt16(Position6));
                    }
                    else
                    {
                        Position6 = Servo6Pos[Pos6Hold];
                        usc.setTarget(6, Convert.ToUInt16(Position6));
                    }
                }
                if (Servo7Pos.Count() != 0)
                {
                    if (Servo7Pos.Count >= (TimeTracker + 1))
                    {
                        Pos7Hold = TimeTracker;
                        Position7 = Servo7Pos[TimeTracker];
                        usc.setTarget(7, Convert.ToUInt16(Position7));
                    }
                    else
                    {
                        Position7 = Servo7Pos[Pos7Hold];
                        usc.setTarget(7, Convert.ToUInt16(Position7));
                    }
                }
                if (Servo8Pos.Count() != 0)
                {
                    if (Servo8Pos.Count >= (TimeTracker + 1))
                    {
                        Pos8Hold = TimeTracker;
                        Position8 = Servo8Pos[TimeTracker];
                        usc.setTarget(8, Convert.ToUInt16(Position8));
                    }
                    else
                    {
                        Position8 = Servo8Pos[Pos8Hold];
                        usc.setTarget(8, Convert.ToUInt16(Position8));
                    }
                }
                if (Servo9Pos.Count() != 0)
                {
                    if (Servo9Pos.Count >= (TimeTracker + 1))
                    {
                        Pos9Hold = TimeTracker;
                        Position9 = Servo9Pos[TimeTracker];
                        usc.setTarget(9, Convert.ToUInt16(Position9));
                    }
                    else
                    {
                        Position9 = Servo9Pos[Pos9Hold];
                        usc.setTarget(9, Convert.ToUInt16(Position9));
                    }
                }
                if (Servo10Pos.Count() != 0)
                {
                    if (Servo10Pos.Count >= (TimeTracker + 1))
                    {
                        Pos10Hold = TimeTracker;
                        Position10 = Servo10Pos[TimeTracker];
                        usc.setTarget(10, Convert.ToUInt16(Position10));
                    }
                    else
                    {
                        Position10 = Servo10Pos[Pos10Hold];
                        usc.setTarget(10, Convert.ToUInt16(Position10));
                    }
                }
                if (Servo11Pos.Count() != 0)
                {
                    if (Servo11Pos.Count >= (TimeTracker + 1))
                    {
                        Pos11Hold = TimeTracker;
                        Position11 = Servo11Pos[TimeTracker];
                        usc.setTarget(11, Convert.ToUInt16(Position11));
                    }
                    else
                    {
                        Position11 = Servo11Pos[Pos11Hold];
                        usc.setTarget(11, Convert.ToUInt16(Position11));
                    }
                }
                if (Servo12Pos.Count() != 0)
                {
                    if (Servo12Pos.Count >= (TimeTracker + 1))
                    {
                        Pos12Hold = TimeTracker;
                        Position12 = Servo12Pos[TimeTracker];
                        usc.setTarget(12, Convert.ToUInt16(Position12));
                    }
                    else
                    {
                        Position12 = Servo12Pos[Pos12Hold];
                        usc.setTarget(12, Convert.ToUInt16(Position12));
                    }
                }
                if (Servo13Pos.Count() != 0)
                {
                    if (Servo13Pos.Count >= (TimeTracker + 1))
                    {
                        Pos13Hold = TimeTracker;
                        Position13 = Servo13Pos[TimeTracker];
                        usc.setTarget(13, Convert.ToUInt16(Position13));
                    }
                    else
                    {
                        Position13 = Servo13Pos[Pos13Hold];
                        usc.setTarget(13, Convert.ToUInt16(Position13));
                    }
                }
                if (Servo14Pos.Count() != 0)
                {
                    if (Servo14Pos.Count >= (TimeTracker + 1))
                    {
                        Pos14Hold = TimeTracker;
                        Position14 = Servo14Pos[TimeTracker];
                        usc.setTarget(14, Convert.ToUInt16(Position14));
                    }
                    else
                    {
                        Position14 = Servo14Pos[Pos14Hold];
                        usc.setTarget(14, Convert.ToUInt16(Position14));
                    }
                }
                if (Servo15Pos.Count() != 0)
                {
                    if (Servo15Pos.Count >= (TimeTracker + 1))
                    {
                        Pos15Hold = TimeTracker;
                        Position15 = Servo15Pos[TimeTracker];
                        usc.setTarget(15, Convert.ToUInt16(Position15));
                    }
                    else
                    {
                        Position15 = Servo15Pos[Pos15Hold];
                        usc.setTarget(15, Convert.ToUInt16(Position15));
                    }
                }
                if (Servo16Pos.Count() != 0)
                {
                    if (Servo16Pos.Count >= (TimeTracker + 1))
                    {
                        Pos16Hold = TimeTracker;
                        Position16 = Servo16Pos[TimeTracker];
                        usc.setTarget(16, Convert.ToUInt16(Position16));
                    }
                    else
                    {
                        Position16 = Servo16Pos[Pos16Hold];
                        usc.setTarget(16, Convert.ToUInt16(Position16));
                    }
                }
                if (Servo17Pos.Count() != 0)
                {
                    if (Servo17Pos.Count >= (TimeTracker + 1))
                    {
                        Pos17Hold = TimeTracker;
                        Position17 = Servo17Pos[TimeTracker];
                        usc.setTarget(17, Convert.ToUInt16(Position17));
                    }
                    else
                    {
                        Position17 = Servo17Pos[Pos17Hold];
                        usc.setTarget(17, Convert.ToUInt16(Position17));
                    }
                }
                if (Servo18Pos.Count() != 0)
                {
                    if (Servo18Pos.Count >= (TimeTracker + 1))
                    {
                        Pos18Hold = TimeTracker;
                        Position18 = Servo18Pos[TimeTracker];
                        usc.setTarget(18, Convert.ToUInt16(Position18));
                    }
                    else
                    {
                        Position18 = Servo18Pos[Pos18Hold];
                        usc.setTarget(18, Convert.ToUInt16(Position18));
                    }
                }
                if (Servo19Pos.Count() != 0)
                {
                    if (Servo19Pos.Count >= (TimeTracker + 1))
                    {
                        Pos19Hold = TimeTracker;
                        Position19 = Servo19Pos[TimeTracker];
                        usc.setTarget(19, Convert.ToUInt16(Position19));
                    }
                    else
                    {
                        Position19 = Servo19Pos[Pos19Hold];
                        usc.setTarget(19, Convert.ToUInt16(Position19));
                    }
                }
                if (Servo20Pos.Count() != 0)
                {
                    if (Servo20Pos.Count >= (TimeTracker + 1))
                    {
                        Pos20Hold = TimeTracker;
                        Position20 = Servo20Pos[TimeTracker];
                        usc.setTarget(20, Convert.ToUInt16(Position20));
                    }
                    else
                    {
                        Position20 = Servo20Pos[Pos20Hold];
                        usc.setTarget(20, Convert.ToUInt16(Position20));
                    }
                }
                if (Servo21Pos.Count() != 0)
                {
                    if (Servo21Pos.Count >= (TimeTracker + 1))
                    {
                        Pos21Hold = TimeTracker;
                        Position21 = Servo21Pos[TimeTracker];
                        usc.setTarget(21, Convert.ToUInt16(Position21));
                    }
                    else
                    {
                        Position21 = Servo21Pos[Pos21Hold];
                        usc.setTarget(21, Convert.ToUInt16(Position21));
                    }
                }
                if (Servo22Pos.Count() != 0)
                {
                    if (Servo22Pos.Count >= (TimeTracker + 1))
                    {
                        Pos22Hold = TimeTracker;
                        Position22 = Servo22Pos[TimeTracker];
                        usc.setTarget(22, Convert.ToUInt16(Position22));
                    }
                    else
                    {
                        Position22 = Servo22Pos[Pos22Hold];
                        usc.setTarget(22, Convert.ToUInt16(Position22));
                    }
                }
                // Channel 23 is the last. Channels with empty lists receive no command at all and
                // keep whatever target the controller last had.
                if (Servo23Pos.Count() != 0)
                {
                    if (Servo23Pos.Count >= (TimeTracker + 1))
                    {
                        Pos23Hold = TimeTracker;
                        Position23 = Servo23Pos[TimeTracker];
                        usc.setTarget(23, Convert.ToUInt16(Position23));
                    }
                    else
                    {
                        Position23 = Servo23Pos[Pos23Hold];
                        usc.setTarget(23, Convert.ToUInt16(Position23));
                    }
                }
                
                // The cursor advances only when a keyframe was sent, so a tick that waits on the
                // audio leaves both fields unchanged.
                TimeTracker++;
                Steps--;
                // Only a loop run wraps around; after a test pass Steps stays at zero and the
                // timer keeps running but sends nothing until a button resets it.
                if (loop1)
                {
                    if (Steps <= 0)
                    {
                        // Rewinding the reader sends the audio back to its start, so sound and
                        // keyframes restart together. The first keyframe of the new pass resets
                        // the hold indexes.
                        if (TheWave != null)
                            TheWave.Position = 0;
                        Steps = WaveTime0.Count;
                        TimeTracker = 0;
                        if (AudioChk.Checked)
                            OutputWave.Play();
                    }
                }
            }
        }

        /// <summary>
        /// Stops and releases the output device before the reader it pulls from, then nulls both so
        /// later null checks see no audio. Fields that are already null are skipped.
        /// </summary>
        private void DisposeWave() // TO PREVENT CRASHED
        {
            if (OutputWave != null)
            {
                if (OutputWave.PlaybackState == NAudio.Wave.PlaybackState.Playing)
                {
                    OutputWave.Stop();
                }
                OutputWave.Dispose();
                OutputWave = null;
            }
            if (TheWave != null)
            {
                TheWave.Dispose();
                TheWave = null;
            }
        }


        /// <summary>
        /// The timer is stopped first so that no tick sends to the controller or reopens it while
        /// it is being closed; then the controller and the audio are released and the form closes.
        /// </summary>
        private void ExitBtn_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            TryToDisconnect();
            // Audio objects are created only together with checking AudioChk, so disposal is
            // skipped when no wave was loaded.
            if (AudioChk.Checked)
            {
                DisposeWave();
            }
            Close();
        }

        /// <summary>
        /// Starts a run the same way as TestTrack1Btn_Click but sets loop1, so timer1_Tick rewinds
        /// the audio and resets the cursor each time Steps runs out, repeating until Stop or Exit.
        /// </summary>
        private void Loop1Btn_Click(object sender, EventArgs e)
        {
            TimeTracker = 0;
            Steps = WaveTime0.Count;
            loop1 = true;

            if (AudioChk.Checked)
            {
                TheWave.Position = 0;
                OutputWave.Play();
            }

            if (Servo0Pos.Count == 0)
            {
                MessageBox.Show("Servo 0 must be programmed for the entire synchronization", "Record with no action if not connected or used",
               MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            timer1.Enabled = true;
        }

        /// <summary>
        /// Halts playback and rewinds everything to keyframe 0 so the next play starts fresh. No
        /// target is sent, so the servos stay at their last positions and the controller stays
        /// connected.
        /// </summary>
        private void StopBtn1_Click(object sender, EventArgs e)
        {
            // TheWave is null when the track has no audio; when present, the reader is rewound
            // even if it is not linked.
            if (TheWave != null)
                TheWave.Position = 0;
            Steps = WaveTime0.Count;
            TimeTracker = 0;
            if (AudioChk.Checked)
            {
                OutputWave.Stop();
            }
            // Disabled last. Windows Forms timer ticks run on the UI thread like this handler, so
            // no tick can interleave with the resets above.
            timer1.Enabled = false;
        }

        private void fileToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        
    }
}

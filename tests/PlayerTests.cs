/*
 * xUnit tests that each build a track with MakeTrack, open a ServoscribePlayer through WithPlayer,
 * load the track by answering its file dialog, press buttons and pump the message loop until
 * enough target lines show up in the captured console text. Dialogs are answered by a polling
 * WinForms timer that is armed before the click that opens them, because that click blocks inside
 * the modal loop. Private controls and lists are read by reflection, so the field names used here
 * must match the player's. The output writer is replaced for each test, so Sent counts grow across
 * several plays within one test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using NAudio.Wave;
using Xunit;

namespace ServoScribePlayer.Tests
{
    // The player's jobs, driven through its own buttons, file dialog and message box on an STA
    // thread. The Maestro stand-in writes each target to standard output, captured here.
    public class PlayerTests
    {
        /// <summary>
        /// First entry of the controller list set in the static constructor; every expected target
        /// line and the connect and disconnect log texts are built from it.
        /// </summary>
        const string Serial = "00012345";
        // The test wave is 44.1 kHz 16-bit stereo, 176400 bytes a second: 80000 is passed at 0.45 s.
        static readonly int[] Offsets = { 20000, 40000, 80000 };
        // Servo 0 has a keyframe each, servo 1 holds its only value, servo 2 is empty.
        static readonly string[] Pass =
        {
            Target(0, 5000), Target(1, 4000), Target(0, 6000), Target(1, 4000), Target(0, 7000), Target(1, 4000),
        };
        /// <summary>
        /// Console text of the current test, set anew by WithPlayer; Sent reads it, so line indexes
        /// keep counting across several plays within one test.
        /// </summary>
        StringWriter output;

        /// <summary>
        /// Runs once before any test creates a window: exceptions raised in event handlers then
        /// propagate out of PerformClick and DoEvents instead of opening the WinForms error dialog,
        /// and two controllers are listed so the tests can check that the first one is chosen.
        /// </summary>
        static PlayerTests()
        {
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            Environment.SetEnvironmentVariable("MAESTRO_SERIALS", Serial + ",00099999");
        }

        /// <summary>
        /// Must match the controller's output line character for character, e.g. Target(0, 5000)
        /// gives "#00012345 servo 0 target 5000".
        /// </summary>
        static string Target(int servo, int target) => "#" + Serial + " servo " + servo + " target " + target;

        /// <summary>
        /// RemoveEmptyEntries drops the empty piece after the final newline, so an empty capture
        /// yields no lines.
        /// </summary>
        string[] Sent => output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

        [Fact]
        public void Start_ShowsTheFirstConnectedControllersSerial()
        {
            string serial = null;
            OnSta(() =>
            {
                // Main runs here, so the player is the only open form and Answer with no player
                // picks it; the timer first ticks inside Application.Run.
                Answer(null, player =>
                {
                    serial = Field<TextBox>(player, "SerialNumtextBox").Text;
                    Click((ServoscribePlayer)player, "ExitBtn");
                });
                // Blocks in Application.Run until the answer above clicks ExitBtn and the form
                // closes.
                typeof(ServoscribePlayer).Assembly.EntryPoint.Invoke(null, null);
            });
            Assert.Equal(Serial, serial);
        }

        [Fact]
        public void Track1_LoadsTheChosenTrack()
        {
            string track = ShowTrack();
            WithPlayer(player =>
            {
                LoadTrack(player, track);
                Assert.Equal(track, Field<Label>(player, "Track1Lbl").Text);
                // Interval 20 and the three offsets come from the second line and from the block
                // after "Wave Data Track" that MakeTrack writes; servo 2 was written with a count
                // of 0.
                Assert.Equal(20, Field<System.Windows.Forms.Timer>(player, "timer1").Interval);
                Assert.Equal(Offsets, Field<List<int>>(player, "WaveTime0"));
                Assert.Equal(new[] { 5000, 6000, 7000 }, Field<List<int>>(player, "Servo0Pos"));
                Assert.Equal(new[] { 4000 }, Field<List<int>>(player, "Servo1Pos"));
                Assert.Empty(Field<List<int>>(player, "Servo2Pos"));
                // A wave path that exists turns the audio box on and opens a reader on that file.
                Assert.True(Field<CheckBox>(player, "AudioChk").Checked);
                Assert.NotNull(Field<WaveFileReader>(player, "TheWave"));
                // A second track replaces the first, and its audio.
                LoadTrack(player, MakeTrack("No Path", new[] { 5000 }));
                // Offsets still match because MakeTrack always writes the same three; the servo
                // lists show that the old values were replaced, not appended to.
                Assert.Equal(Offsets, Field<List<int>>(player, "WaveTime0"));
                Assert.Equal(new[] { 5000 }, Field<List<int>>(player, "Servo0Pos"));
                Assert.Empty(Field<List<int>>(player, "Servo1Pos"));
                // With "No Path" no wave file exists, so audio is off and the earlier reader is
                // gone.
                Assert.False(Field<CheckBox>(player, "AudioChk").Checked);
                Assert.Null(Field<WaveFileReader>(player, "TheWave"));
            });
        }

        [Fact]
        public void TestPlay1_SendsEachKeyframeOnceTheAudioHasPassedIt()
        {
            string track = ShowTrack();
            WithPlayer(player =>
            {
                LoadTrack(player, track);
                // Six lines: three keyframes, each sending servo 0's value and then servo 1's held
                // 4000; servo 2, being empty, sends nothing.
                List<long> sentAt = ClickAndTime(player, "TestTrack1Btn", Pass.Length);
                Pump(700); // past the end of the audio: the pass is over
                // Exactly Pass: nothing more was sent once the last keyframe went out, and the
                // second listed controller received nothing.
                Assert.Equal(Pass, Sent);
                Assert.Equal("Connected to #" + Serial + ".", Field<TextBox>(player, "LogtextBox").Text);
                // 60000 bytes of audio, 0.34 s, lie between the first and the last keyframe.
                Assert.True(sentAt[4] - sentAt[0] >= 200, "keyframes sent " + string.Join(", ", sentAt) + " ms after play");
                // Played again without Stop, the audio starts over with the keyframes.
                sentAt = ClickAndTime(player, "TestTrack1Btn", 2 * Pass.Length);
                // Sent still holds the first pass, so the second pass adds six more lines after
                // it.
                Assert.Equal(Pass.Concat(Pass), Sent);
                // ClickAndTime stamps the six lines already present at about 0 ms, so indexes 6
                // and 10 are the first and third keyframes of the new pass, again 0.34 s of audio
                // apart.
                Assert.True(sentAt[10] - sentAt[6] >= 200, "keyframes sent " + string.Join(", ", sentAt) + " ms after play");
            });
        }

        [Fact]
        public void TestPlay1_WaitsForTheControllerNamedInTheBox()
        {
            string track = ShowTrack();
            WithPlayer(player =>
            {
                TextBox serial = Field<TextBox>(player, "SerialNumtextBox");
                // This serial is not in the controller list, so nothing may be sent while the box
                // holds it.
                serial.Text = "00077777";
                LoadTrack(player, track);
                Click(player, "TestTrack1Btn");
                Pump(300);
                Assert.Empty(Sent);
                // Corrected without another click; the test expects sending to begin within 3 s.
                serial.Text = Serial;
                Pump(3000, () => Sent.Length >= 2);
                Assert.Equal(Pass.Take(2), Sent.Take(2));
            });
        }

        [Fact]
        public void TestPlay1_WarnsWhenServo0IsEmptyAndStillPlays()
        {
            // Servo 0 empty and servo 1 holding 4000, with the usual three offsets.
            string track = MakeTrack("show.wav", new int[0], new[] { 4000 });
            WithPlayer(player =>
            {
                var warnings = new List<string>();
                // Arms the answer before clicking, because the click stays inside the modal box
                // until OK closes it; the warning text is read from the box's private msgbox_text
                // field.
                Action play = () =>
                {
                    Answer(player, box =>
                    {
                        warnings.Add(Field<string>(box, "msgbox_text"));
                        All(box).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                    });
                    Click(player, "TestTrack1Btn");
                };
                play(); // before any track is loaded
                Pump(200);
                LoadTrack(player, track);
                play();
                Pump(3000, () => Sent.Length >= 3);
                // Two warnings, one for each click, including the one made before any track was
                // loaded.
                Assert.Equal(Enumerable.Repeat("Servo 0 must be programmed for the entire synchronization", 2), warnings);
                // Servo 1's value goes out three times, matching the three offsets, even though
                // servo 0 is empty; the first click sent nothing.
                Assert.Equal(Enumerable.Repeat(Target(1, 4000), 3), Sent);
            });
        }

        [Fact]
        public void Loop1_SendsTheFirstKeyframeAgainAfterTheLast()
        {
            string track = ShowTrack();
            WithPlayer(player =>
            {
                LoadTrack(player, track);
                // The six lines of the pass, plus the two lines of the first keyframe sent again.
                List<long> sentAt = ClickAndTime(player, "Loop1Btn", Pass.Length + 2);
                Click(player, "StopBtn1");
                Assert.Equal(Pass.Concat(Pass.Take(2)), Sent.Take(Pass.Length + 2));
                // The audio was rewound: the first keyframe waits for its 20000 bytes again.
                Assert.True(sentAt[6] - sentAt[4] >= 50, "keyframes sent " + string.Join(", ", sentAt) + " ms after play");
            });
        }

        [Fact]
        public void Loop1_WithNoAudioSendsAKeyframeEachTick()
        {
            string track = ShowTrack("No Path");
            WithPlayer(player =>
            {
                LoadTrack(player, track);
                Click(player, "Loop1Btn");
                // No wave is written, so the wrap back to servo 0's first keyframe has to happen
                // without any audio position.
                Pump(3000, () => Sent.Length >= Pass.Length + 2);
                Click(player, "StopBtn1");
                Assert.Equal(Pass.Concat(Pass.Take(2)), Sent.Take(Pass.Length + 2));
            });
        }

        [Fact]
        public void Stop1_HaltsAndRewindsSoTheNextPlayStartsFromTheTop()
        {
            string track = ShowTrack();
            WithPlayer(player =>
            {
                LoadTrack(player, track);
                Click(player, "TestTrack1Btn");
                Pump(3000, () => Sent.Length >= 2);
                Click(player, "StopBtn1");
                // Stopped after the first keyframe, and the reader is back at byte 0.
                Assert.Equal(0, Field<WaveFileReader>(player, "TheWave").Position);
                // 600 ms covers the remaining keyframes at 40000 and 80000 bytes (under 0.46 s),
                // so any sending left running would show up here.
                Pump(600);
                Assert.Equal(Pass.Take(2), Sent);
                Click(player, "TestTrack1Btn");
                Pump(3000, () => Sent.Length >= 4);
                // The third and fourth lines repeat the first keyframe, so play restarted from the
                // top.
                Assert.Equal(Pass.Take(2).Concat(Pass.Take(2)), Sent.Take(4));
            });
        }

        [Fact]
        public void Exit_DisconnectsReleasesTheAudioAndCloses()
        {
            string track = ShowTrack();
            WithPlayer(player =>
            {
                var log = new List<string>();
                TextBox box = Field<TextBox>(player, "LogtextBox");
                // Keeps every text the log shows, so a message that is replaced before the check
                // still counts.
                box.TextChanged += (s, e) => log.Add(box.Text);
                LoadTrack(player, track);
                Click(player, "TestTrack1Btn");
                Pump(3000, () => Sent.Length >= 2);
                Click(player, "ExitBtn");
                Assert.Contains("Disconnected from #" + Serial + ".", log);
                Assert.Null(Field<WaveFileReader>(player, "TheWave"));
                // Read as object, so the check does not depend on the type of the output device.
                Assert.Null(Field<object>(player, "OutputWave"));
                Assert.True(player.IsDisposed);
            });
        }

        static void OnSta(Action body)
        {
            Exception failure = null;
            // WinForms dialogs need an STA thread, so the body runs on a fresh one. Its exception
            // is rethrown here through ExceptionDispatchInfo, which keeps the original stack
            // trace, so assertion failures reach xUnit.
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { failure = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        // Shows the player, runs the body, then leaves through Exit so the audio thread ends.
        void WithPlayer(Action<ServoscribePlayer> body)
        {
            OnSta(() =>
            {
                // Redirected before the player exists, so every target it sends in this test lands
                // in the new writer.
                output = new StringWriter();
                Console.SetOut(output);
                var player = new ServoscribePlayer();
                player.Show();
                try { body(player); }
                finally
                {
                    // Tests that exit on their own leave a disposed player; the others are closed
                    // through ExitBtn, even when an assertion failed.
                    if (!player.IsDisposed)
                        Click(player, "ExitBtn");
                }
            });
        }

        /// <summary>
        /// Reads a private instance field declared on the runtime type; a misspelt name makes
        /// GetField return null, and the call then throws NullReferenceException.
        /// </summary>
        static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        static void Click(ServoscribePlayer player, string button) => Field<Button>(player, button).PerformClick();

        /// <summary>
        /// Runs the message loop in 10 ms steps until time runs out or done returns true; done is
        /// checked before each step, and a timeout returns quietly, leaving the caller's assertion
        /// to fail.
        /// </summary>
        static void Pump(int milliseconds, Func<bool> done = null)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < milliseconds && (done == null || !done()))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // Clicks the button and lets the player run until it has sent that many targets; returns
        // when each one was sent, in ms after the click.
        List<long> ClickAndTime(ServoscribePlayer player, string button, int targets)
        {
            var clock = Stopwatch.StartNew();
            var sentAt = new List<long>();
            Click(player, button);
            Pump(4000, () =>
            {
                // Each new line gets the time it was first seen, so stamps are only as precise as
                // one Pump step, and lines already present at the click get about 0.
                while (sentAt.Count < Sent.Length)
                    sentAt.Add(clock.ElapsedMilliseconds);
                return Sent.Length >= targets;
            });
            return sentAt;
        }

        /// <summary>
        /// Every descendant control, depth first, with each parent before its children; the root
        /// itself is not included.
        /// </summary>
        static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        // Answers the next form other than the player (file dialog or message box) once it is open;
        // with no player given, the first form.
        static void Answer(Form player, Action<Form> answer)
        {
            // A WinForms timer ticks on this thread only while a message loop runs (Pump, a modal
            // dialog or Application.Run), so it must be armed before the click that opens the
            // dialog.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // With player null every open form matches, so the first one is taken.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != player);
                if (dialog == null)
                    return;
                // Disposed before answering, so it cannot fire again inside the nested loops that
                // the answer's clicks may start.
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
        }

        static void LoadTrack(ServoscribePlayer player, string track)
        {
            Answer(player, dialog =>
            {
                // Types the path into the first combo box whose text is empty and presses Open;
                // the click below stays inside the modal dialog until this runs.
                All(dialog).OfType<ComboBox>().First(c => c.Text == "").Text = track;
                All(dialog).OfType<Button>().First(b => b.Text == "Open").PerformClick();
            });
            Click(player, "Track1Btn");
        }

        // The track behind Pass, with a wave or with "No Path".
        static string ShowTrack(string wave = "show.wav") => MakeTrack(wave, new[] { 5000, 6000, 7000 }, new[] { 4000 });

        // Writes a one-second silent wave (unless the path is "No Path") and a .ssf that names
        // it, in the layout Track1Btn_Click reads: interval 20 ms, the Offsets, and servo i with
        // servos[i] (the others empty).
        static string MakeTrack(string wave, params int[][] servos)
        {
            // A fresh folder for each call keeps tests from sharing files.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            if (wave != "No Path")
            {
                wave = Path.Combine(folder, wave);
                // 176400 zero bytes make one second of silence: 44100 Hz × 2 bytes × 2 channels.
                using (var writer = new WaveFileWriter(wave, new WaveFormat(44100, 16, 2)))
                    writer.Write(new byte[176400], 0, 176400);
            }
            // The wave path (or "No Path" as it stands) comes first, then the interval, then 48
            // filler lines before the marker, the offset count and the offsets.
            var lines = new List<string> { wave, "20" };
            lines.AddRange(Enumerable.Repeat("junk", 48));
            lines.Add("Wave Data Track");
            lines.Add(Offsets.Length.ToString());
            lines.AddRange(Offsets.Select(o => o.ToString()));
            // All 24 servos are written, each as its name, a header line, a count and that many
            // positions; e.g. ShowTrack gives servo 0 the count 3 followed by 5000, 6000 and 7000,
            // and servo 2 onwards the count 0.
            for (int servo = 0; servo < 24; servo++)
            {
                int[] positions = servo < servos.Length ? servos[servo] : new int[0];
                lines.AddRange(new[] { "Servo " + servo, "header", positions.Length.ToString() });
                lines.AddRange(positions.Select(p => p.ToString()));
            }
            string track = Path.Combine(folder, "show.ssf");
            File.WriteAllLines(track, lines);
            return track;
        }
    }
}

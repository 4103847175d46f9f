/*
 * Exercises the command file player and recorder. The parseCom tests check how one text line
 * becomes a time, a command and up to six short parameters. The playback tests load a temporary
 * file through the private readFile method and start the player. They then wait on the PtTrig and
 * LogOut events, which arrive from the player's own run, with timeouts. The last test records one
 * item and reads the written file back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace PTX_control.Tests
{
    public class ComFileTests : IDisposable
    {
        private readonly ComPlayer player = new ComPlayer();

        /// <summary>
        /// xUnit builds a new class instance for each test and disposes it afterwards, so every
        /// test gets a fresh player and this ends any playback that test left running.
        /// </summary>
        public void Dispose()
        {
            player.playQuit();
        }

        [Fact]
        public void PlayerReadsTriggerAndStartLines()
        {
            uint time = 0;
            int param_num = 0;
            short[] param = new short[ComPlayer.comParamMaxNum];

            // Leading spaces and the space after the comma are accepted; TRIG carries four
            // parameters, e.g. pan mode 1 at speed 15 and tilt mode 2 at speed 10.
            Assert.Equal(playCmd.PLAY_COM_TRIG, player.parseCom("   1000, TRIG,1,15,2,10", ref time, ref param_num, param));
            Assert.Equal(1000u, time);
            Assert.Equal(4, param_num);
            Assert.Equal(new short[] { 1, 15, 2, 10 }, param.Take(4).ToArray());

            Assert.Equal(playCmd.PLAY_COM_START, player.parseCom("0,START,1,15,2,10,-2000,-1000", ref time, ref param_num, param));
            Assert.Equal(6, param_num);
            // The whole buffer is compared here, so comParamMaxNum must be 6: four trigger values
            // followed by the pan and tilt start positions.
            Assert.Equal(new short[] { 1, 15, 2, 10, -2000, -1000 }, param);
        }

        /// <summary>
        /// A non-numeric time, a missing command, seven parameters (one over the buffer) and a
        /// non-numeric parameter all give ERROR, while an unknown command name such as MOVE gives
        /// NONE.
        /// </summary>
        [Theory]
        [InlineData("abc,TRIG,1,15,2,10", playCmd.PLAY_COM_ERROR)]
        [InlineData("1000,MOVE,1,15", playCmd.PLAY_COM_NONE)]
        [InlineData("1000", playCmd.PLAY_COM_ERROR)]
        [InlineData("1000,START,1,2,3,4,5,6,7", playCmd.PLAY_COM_ERROR)]
        [InlineData("1000,TRIG,1,x,2,10", playCmd.PLAY_COM_ERROR)]
        public void PlayerRejectsMalformedLines(string line, playCmd expected)
        {
            uint time = 0;
            int param_num = 0;
            Assert.Equal(expected, player.parseCom(line, ref time, ref param_num, new short[ComPlayer.comParamMaxNum]));
        }

        [Fact]
        public void PlayerSkipsMalformedLineWithoutRepeatingTrigger()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "0,TRIG,1,15,2,10", "abc,TRIG,1,15,2,10", "100,STOP" });
            int trigs = 0;
            var stopped = new ManualResetEventSlim();
            player.PtTrig += (pan_mode, pan_speed, tilt_mode, tilt_speed) => trigs++;
            player.LogOut += (time, text) => { if (time == ComPlayer.logOut_StopMsg) stopped.Set(); };

            // readFile is private, so reflection loads the file without the file dialog path.
            typeof(ComPlayer).GetMethod("readFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(player, new object[] { file });
            player.playStart();

            Assert.True(stopped.Wait(5000));
            // Exactly one trigger: the bad second line is skipped without firing the first line's
            // trigger again, and the STOP line ends playback.
            Assert.Equal(1, trigs);
            File.Delete(file);
        }

        [Fact]
        public void PlayerTakesNoPositionFromStartOrStopLineWithoutOne()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "0,START,1,15,2,10", "100,STOP,1,15,2,10" });
            var logs = new System.Collections.Concurrent.ConcurrentQueue<string>();
            var stopped = new ManualResetEventSlim();
            player.LogOut += (time, text) => { logs.Enqueue(text); if (time == ComPlayer.logOut_StopMsg) stopped.Set(); };

            typeof(ComPlayer).GetMethod("readFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(player, new object[] { file });
            short pan_pos = 0, tilt_pos = 0;
            // The START line has only four parameters, so there is no start position to report.
            Assert.False(player.playStartPos(ref pan_pos, ref tilt_pos));
            player.playStart();

            Assert.True(stopped.Wait(5000));
            Assert.DoesNotContain(logs, text => text.Contains("pan_pos"));
            File.Delete(file);
        }

        [Fact]
        public void PlayerStoppedBeforeStopLinePlaysAgainFromStart()
        {
            string file = Path.GetTempFileName();
            // The STOP line lies a minute ahead, so playback is still running when playStop is
            // called.
            File.WriteAllLines(file, new[] { "0,TRIG,1,15,2,10", "60000,STOP" });
            var trigged = new SemaphoreSlim(0);
            player.PtTrig += (pan_mode, pan_speed, tilt_mode, tilt_speed) => { if (pan_speed == 15) trigged.Release(); };

            typeof(ComPlayer).GetMethod("readFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(player, new object[] { file });
            player.playStart();
            Assert.True(trigged.Wait(5000));
            Thread.Sleep(200);
            player.playStop();
            Thread.Sleep(200);
            // Starting again after a stop plays from the first line, so the speed-15 trigger must
            // fire a second time.
            player.playStart();

            Assert.True(trigged.Wait(5000));
            File.Delete(file);
        }

        [Fact]
        public void RecorderWritesTimedLines()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ptx_rec_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The recorder takes its output folder from this user setting.
            Properties.Settings.Default.recFilePath = folder;
            var recorder = new ComRecorder();

            Assert.Equal("Stop", recorder.getRecStatus());
            recorder.recPrepare();
            Assert.Equal("Pre Rec.", recorder.getRecStatus());
            recorder.recStart();
            Assert.Equal("Recording", recorder.getRecStatus());
            recorder.recItem(1000, "TRIG,1,15,2,10");
            recorder.recStop();
            Assert.Equal("Stop", recorder.getRecStatus());

            // The recorder joins folder and file with '\\': on Linux that stays in the file's name.
            string file = Directory.GetFiles(folder, "ptx*.txt")
                .Concat(Directory.GetFiles(Path.GetDirectoryName(folder))
                    .Where(f => Path.GetFileName(f).StartsWith(Path.GetFileName(folder) + "\\ptx")))
                .Single();
            // The expected line shows the time right-aligned to seven characters, then a comma and
            // a space, then the item text.
            Assert.Equal(new[] { "   1000, TRIG,1,15,2,10" }, File.ReadAllLines(file));
            File.Delete(file);
            Directory.Delete(folder);
        }
    }
}

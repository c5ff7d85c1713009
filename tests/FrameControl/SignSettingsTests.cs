/*
 * Round-trips a sign settings object through its own stream format, checks the register payloads
 * two controller types build for one layout, and checks that a calibration load, a firmware
 * capability lookup and a settings download each behave as expected. The round trip links a face,
 * a controller and one peripheral device into the settings before writing, so each kind of child
 * is expected back. Payload words are read big-endian at fixed offsets by At. The two waiting
 * tests run their call in a task with a time limit, so a hang fails the test instead of stalling
 * the run.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DataEnum;
using FileInterface;
using FrameControl;
using FrameControl.Calibration;
using FrameControl.Networking;
using FrameControl.Networking.LM100Development;
using FrameControl.Networking.PelderoconsoleDevelopment;
using Xunit;

namespace Tests.FrameControl
{
    public class SignSettingsTests
    {
        [Fact]
        public void SignSettingsSaveAndLoadBack()
        {
            SignSettingsData ssd = new SignSettingsData();
            ssd.ControllerType = ControllerType.DIS14;
            ssd.PixelWidth = 128;
            ssd.PixelHeight = 64;
            // Driver and both clocks are set after the board object is built, so the reload must
            // carry these set values rather than any board-type default.
            ssd.DisplayBoard = new DisplayBoardDef(DisplayBoardType.MBI5025A2_U5V5C_32x16);
            ssd.DisplayBoard.Driver = DisplayBoardDriver.MBI_5025;
            ssd.DisplayBoard.ActualGClock = ClockSpeed.TwentyMHz;
            ssd.DisplayBoard.AcutalDataClock = ClockSpeed.TenMHz;
            // The face is linked both ways, to the settings and into its face list, and the later
            // FaceCount of 1 depends on the AddFace call.
            Face face = new Face(null);
            face.SignSettings = ssd;
            ssd.AddFace(face);
            DIS14Controller c = new DIS14Controller("c", ssd.DisplayBoard, ssd, null);
            c.PixelWidth = 128;
            c.PixelHeight = 64;
            face.AddController(c);
            // Sideloading puts exactly one device in the manager, which Assert.Single below relies
            // on.
            ssd.PeripheralManager.SideloadDevices(new List<BaseDevice> { new LM100DeviceV2(null, null) { Address = "127.0.0.1" } });

            MemoryStream ms = ssd.SettingsStream();
            // Writing leaves the stream at its end, so it is rewound before the reader starts.
            ms.Position = 0;
            SignSettingsData back = new SignSettingsData();
            Assert.True(back.LoadConfigFromStream(new TagReader(ms), null));
            Assert.Equal(ControllerType.DIS14, back.ControllerType);
            Assert.Equal(DisplayBoardType.MBI5025A2_U5V5C_32x16, back.DisplayBoard.DisplayBoard);
            Assert.Equal(DisplayBoardDriver.MBI_5025, back.DisplayBoard.Driver);
            Assert.Equal(ClockSpeed.TwentyMHz, back.DisplayBoard.ActualGClock);
            Assert.Equal(ClockSpeed.TenMHz, back.DisplayBoard.AcutalDataClock);
            // Four by four matches 128 / 32 boards wide and 64 / 16 boards high for the 32x16
            // board type.
            Assert.Equal(new[] { 4, 4 }, new[] { back.BoardsWide, back.BoardsHigh });
            Assert.Equal(1, back.FaceCount);
            Assert.Equal(128, back.GetFace(0).GetController(0).PixelWidth);
            Assert.Equal("127.0.0.1", Assert.Single(back.PeripheralManager.AllDevices).Address);
        }

        /// <summary>
        /// Reads four bytes as one big-endian int: bytes 0, 0, 1, 0 give 256.
        /// </summary>
        static int At(byte[] payload, int offset)
        {
            return (payload[offset] << 24) | (payload[offset + 1] << 16) | (payload[offset + 2] << 8) | payload[offset + 3];
        }

        // A 64x64 controller of the settings' default board (MBI5025A2 32x32, sized from its
        // name): two rows of two boards on connectors 0 and 1. Register values come from the
        // controllers' own clock tables and the board size.
        [Fact]
        public void ControllerPayloadsFollowTheLayout()
        {
            // Each controller gets its own default settings object, expected to hold 2 by 2
            // boards.
            SignSettingsData ssd12 = new SignSettingsData(), ssd14 = new SignSettingsData();
            Assert.Equal(new[] { 2, 2 }, new[] { ssd12.BoardsWide, ssd12.BoardsHigh });
            Controller[] controllers = { new DIS12Controller("a", ssd12.DisplayBoard, ssd12, null), new DIS14Controller("b", ssd14.DisplayBoard, ssd14, null) };
            // Registers: last connector, G clock, TSU, TPH, TPL, red level, width, board w/h,
            // chips per board, pixel height, table size, then connector 0 and 1 records.
            int[][] offsets = { new[] { 28, 32, 36, 40, 44, 48, 60, 64, 68, 72, 112, 120 }, new[] { 0x1C, 0x20, 0x24, 0x28, 0x2C, 0x30, 0x3C, 0x40, 0x44, 0x48, 0x70, 0x78 } };
            int[][] expected = { new[] { 3, 4, 0, 2, 0, 171 << 2, 64, 32, 32, 64, 64, 4096 }, new[] { 7, 80, 44, 83, 40, 171 << 2, 64, 32, 32, 64, 64, 4096 } };
            for (int i = 0; i < 2; i++)
            {
                controllers[i].PixelWidth = 64;
                controllers[i].PixelHeight = 64;
                // Outputs are set after both sizes, so the connector records checked below follow
                // the 64x64 size.
                controllers[i].AutoSetControllerOutputs();
                byte[] payload = controllers[i].GeneratePayLoad(ControllerRole.DRIVER);
                for (int r = 0; r < offsets[i].Length; r++)
                    Assert.Equal(expected[i][r], At(payload, offsets[i][r]));
                // Each connector record is five words, with connector 0 at 128 and connector 1 at
                // 192; only the third word differs, 0 against 32, one 32-pixel board row lower.
                for (int r = 0; r < 5; r++)
                {
                    Assert.Equal(new[] { 8, 0, 0, 2, 1 }[r], At(payload, 128 + 4 * r));
                    Assert.Equal(new[] { 8, 0, 32, 2, 1 }[r], At(payload, 192 + 4 * r));
                }
            }
        }

        // A calibration stream handed over past its end reads nothing: the load ends with an error.
        [Fact]
        public void CalibrationTableStreamNotAtStartEndsWithError()
        {
            MemoryStream ms = new MemoryStream();
            // After the write the position is 16, the end of the stream, and it is not rewound.
            ms.Write(new byte[2 * 2 * 4], 0, 16);
            Task<CalibrationTable> load = Task.Run(() => CalibrationTable.LoadTables(ms, 2, 2));
            // The five-second limit turns a hang into a failed assert.
            Assert.True(load.Wait(5000));
            Assert.True(load.Result.ErrorInTable);
        }

        // Firmware between two listed releases gets the capabilities of the release below it.
        [Fact]
        public void Dis14FirmwareBetweenListedReleasesHasCaps()
        {
            SignSettingsData ssd = new SignSettingsData();
            DIS14Controller c = new DIS14Controller("c", ssd.DisplayBoard, ssd, null);
            // This version is expected to fall between two releases listed by the controller.
            c.FirmwareVersion = "1.2.0.2";
            Assert.True(c.GetControllerCaps().CalTable);
        }

        // A settings download that has nothing to send through ends at its start timeout.
        [Fact]
        public void SettingsDownloadWithNoSenderEndsAtItsTimeout()
        {
            FileDownloadHelper download = new FileDownloadHelper("server.cfg", new MemoryStream());
            download.StartDownloadTimeout = 100;
            // StartCommand runs on its own task, so a call that never returns fails the ten-second
            // wait.
            Task start = Task.Run(() => download.StartCommand());
            Assert.True(start.Wait(10000));
            Assert.True(download.Error);
        }
    }
}

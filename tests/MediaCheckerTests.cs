/*
 * Each test drives the plugin directly instead of through a window: it loads the plugin as the
 * client does, calls Start, OnSsmUnitSelected and OnMediaReceived itself, and then reads the text
 * of the plugin's child controls. The media service maps only unit 1 to H264, so only a camera
 * with UnitId 1 gets frames. xUnit builds a new instance of the class for each test, so each test
 * has its own plugin and media service.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Alredor.Ssm.Client;
using Alredor.Ssm.Common.Types;
using Alredor.Ssm.Common.Types.Media;
using Alredor.Ssm.Common.Types.Units;
using Alredor.Ssm.Sdk.Extension;
using Alredor.Ssm.Sdk.Extension.Services;
using Xunit;

namespace Alredor.Ssm.Sdk.Samples.MediaChecker.Tests
{
    // The plugin loaded as the client loads it. One class: controls don't like parallel threads.
    public class MediaCheckerTests
    {
        /// <summary>
        /// The catalog folder is the test output folder, so the plugin's assembly must be copied
        /// there for GetExportedValue to find exactly one Plugin.
        /// </summary>
        private readonly Plugin plugin = SsmClient.Load(
            AppDomain.CurrentDomain.BaseDirectory,
            new ExtensionMediaService(new Dictionary<uint, string> { { 1, "H264" } }));

        public MediaCheckerTests()
        {
            // BeginInvoke needs the control's handle.
            this.plugin.CreateControl();
        }

        /// <summary>
        /// Index 1 relies on the order in which the plugin adds its controls; index 0 holds the
        /// unit information.
        /// </summary>
        private string MediaInfo => this.plugin.Controls[1].Text;

        // Waits longer than a frame takes, then runs the posted label updates.
        private void Pump()
        {
            // The stub's timer ticks at once and then every 1000 ms, so 1200 ms leaves room for at
            // least one frame.
            Thread.Sleep(1200);
            Application.DoEvents();
        }

        private class DomeCamera : SsmCamera
        {
        }

        [Fact]
        public void LoadFindsThePluginAndItsDescriptor()
        {
            var descriptor = this.plugin.Descriptor;
            Assert.Equal(
                "MediaChecker 1.0 Example Vendor Co. Ltd",
                string.Join(" ", descriptor.Name, descriptor.Version, descriptor.Vendor.Name));
            Assert.StartsWith("Media Checking Sample Plugin", descriptor.Description);
        }

        [Fact]
        public void StartShowsTheMessageBox()
        {
            string text = null;
            // Start blocks while the modal box is open, and the box's message loop still
            // dispatches this timer's ticks, which read the box's text and close it.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Mono's message box keeps its text in this field.
                var box = Application.OpenForms[0];
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
                timer.Stop();
            };
            timer.Start();
            this.plugin.Start();
            Assert.Equal("This plugin is a sample for PlugIn SDK.", text);
        }

        [Fact]
        public void UnitsOtherThanACameraShowTheirInformationAndOpenNoVideo()
        {
            this.plugin.OnSsmUnitSelected(new SsmUnit { UnitId = 7, Name = "Door" });
            Assert.Equal("Unit Type: Alredor.Ssm.Common.Types.Units.SsmUnit, UID: 7, Name: Door", this.plugin.Controls[0].Text);
            // This is a subclass of SsmCamera whose unit does have a codec, yet the media text
            // keeps its initial value.
            this.plugin.OnSsmUnitSelected(new DomeCamera { UnitId = 1 });
            this.Pump();
            Assert.Equal("Media Information Displayed Here.", this.MediaInfo);
        }

        [Fact]
        public void CameraVideoShowsVideoFramesUntilTheNextSelection()
        {
            this.plugin.OnSsmUnitSelected(new SsmCamera { UnitId = 1 });
            this.Pump();
            Assert.Matches("^Codec: H264, Time: .*:", this.MediaInfo);
            // An audio frame must leave the video text unchanged, even with another codec;
            // DoEvents alone runs any update it posted.
            this.plugin.OnMediaReceived(new SsmMedia { Frame = new SsmFrame { MediaType = MEDIA_TYPE.MediaTypeAudio, CodecType = "AAC" } });
            Application.DoEvents();
            Assert.StartsWith("Codec: H264", this.MediaInfo);
            // Selecting a unit that is not a camera closes the open video.
            this.plugin.OnSsmUnitSelected(new SsmUnit());
            this.Pump();
            Assert.Equal("Video Closed.", this.MediaInfo);
        }
    }
}

/*
 * A Windows Forms plugin that shows details of the selected unit in one label and details of
 * incoming video frames in another. When a unit is selected, any video opened for the previous
 * selection is closed, and video opens only when the new unit is exactly an SsmCamera. The
 * renderer ID returned by the media service is kept in a field so the next selection can close
 * that video. Media callbacks update their label through BeginInvoke, while the unit callback
 * writes its label directly.
 */
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Windows.Forms;
using Alredor.Ssm.Common.Types.Events;
using Alredor.Ssm.Common.Types.Media;
using Alredor.Ssm.Common.Types.Units;
using Alredor.Ssm.Sdk.Extension;
using Alredor.Ssm.Sdk.Extension.Services;
using MediaType = Alredor.Ssm.Common.Types.MEDIA_TYPE;

namespace Alredor.Ssm.Sdk.Samples.MediaChecker
{
    public class MediaChecker : Plugin
    {
        /// <summary>
        /// Unit Information
        /// </summary>
        private readonly Label LabelSsmUnitInfo = new Label();

        /// <summary>
        /// Written only by the media callback with codec and time, or by the unit callback with
        /// "Video Closed." when it replaces a renderer.
        /// </summary>
        private readonly Label LabelMediaInfo = new Label();

        /// <summary>
        /// Renderer ID
        /// </summary>
        private uint rendererID;

        /// <summary>
        /// To get Media
        /// </summary>
        [Import]
        private ExtensionMediaService mediaProvider;

        /// <summary>
        /// Both labels are created when the fields are initialised, then positioned and added to
        /// this control before the start handler is attached.
        /// </summary>
        public MediaChecker()
        {
            // UI on Plugin
            this.LabelSsmUnitInfo.Location = new Point(100, 100); 
            this.LabelSsmUnitInfo.AutoSize = true;
            this.LabelSsmUnitInfo.Text = "Unit Information Displayed Here.";

            this.LabelMediaInfo.Location = new Point(100, 300);
            this.LabelMediaInfo.AutoSize = true;
            this.LabelMediaInfo.Text = "Media Information Displayed Here.";

            // Control on Plugin
            this.Controls.Add(this.LabelSsmUnitInfo);
            this.Controls.Add(this.LabelMediaInfo);

            // When plugin loaded and started, get invoked
            this.BeforePluginStart += this.MediaChecker_BeforePluginStart;
        }

        /// <summary>
        /// MessageBox.Show is modal, so this handler waits until the user dismisses the box.
        /// </summary>
        private void MediaChecker_BeforePluginStart(object sender, PluginCancelEventArgs e)
        {
            // To check this plugin was loaded.
            MessageBox.Show("This plugin is a sample for PlugIn SDK.");
        }

        /// <summary>
        /// Each read builds a new descriptor rather than returning a cached one.
        /// </summary>
        public override PluginDescriptor Descriptor
        {
            get
            {
                return
                    new PluginDescriptor(
                        "MediaChecker",
                        new Version("1.0"),
                        new PluginVendor
                        {
                            Name = "Example Vendor Co. Ltd",
                            Company = "Example Vendor Co. Ltd",
                            Email = string.Empty,
                            Contact = "000-0000-0000",
                            Url = "http://www.vendor.example/"
                        },
                        "Media Checking Sample Plugin to show selected unit information and get original video");
            }
        }

        /// <summary>
        /// Get data from plugin setting.
        /// </summary>
        /// <param name="id">SSM ID</param>
        /// <param name="password">SSM Password</param>
        /// <param name="ip">SSM IP</param>
        /// <param name="port">SSM Port</param>
        /// <param name="customizingText">Extra Data field</param>
        public override void SetData(string id, string password, string ip, string port, string customizingText)
        {
        }

        /// <summary>
        /// On Media is received, invoked
        /// </summary>
        /// <param name="ssmMedia"></param>
        protected override void OnMediaReceived(SsmMedia ssmMedia)
        {
            // BeginInvoke queues the delegate onto this control's UI thread and returns without
            // waiting, so the label is changed only on that thread.
            this.BeginInvoke(
                new Action(
                    delegate
                        {
                            // Frames of any other media type are ignored, and the label keeps the
                            // last video frame's text.
                            if (ssmMedia.Frame.MediaType == MediaType.MediaTypeVideo) // Only Video
                            {
                                this.LabelMediaInfo.Text = string.Format(
                                    "Codec: {0}, Time: {1}",
                                    ssmMedia.Frame.CodecType.ToString(),
                                    ssmMedia.Frame.Time.ToString());
                            }
                        }));
        }

        /// <summary>
        ///  When SSM unit is selected, invoked
        /// </summary>
        /// <param name="ssmUnit"></param>
        protected override void OnSsmUnitSelected(SsmUnit ssmUnit)
        {
            // The type shown is the runtime type, so a camera appears as SsmCamera rather than
            // SsmUnit.
            this.LabelSsmUnitInfo.Text = string.Format(
                "Unit Type: {0}, UID: {1}, Name: {2}",
                ssmUnit.GetType().ToString(),
                ssmUnit.UnitId,
                ssmUnit.Name);

            // Zero marks that no video is open. Closing first means at most one renderer ID is
            // tracked, and reselecting the same camera closes and reopens its video.
            if (this.rendererID != 0)
            {
                this.mediaProvider.CloseVideo(this.rendererID);
                this.rendererID = 0;
                this.LabelMediaInfo.Text = "Video Closed.";
            }

            // SsmCamera : Video
            if (ssmUnit.GetType() == typeof(SsmCamera))
            {
                // The exact type comparison means a subclass of SsmCamera would not open video. If
                // ShowVideo returns 0, the next selection skips CloseVideo.
                this.rendererID = this.mediaProvider.ShowVideo(ssmUnit.UnitId, true);
            }
        }

        /// <summary>
        /// Event Handler
        /// </summary>
        /// <param name="evtObj">Event Object from SSM</param>
        protected override void OnEventReceived(SsmEvent evtObj)
        {
        }

        protected override void StartPlugin()
        {
        }

        protected override void StopPlugin()
        {
        }
    }
}

// Stand-in for the SSM client and its plugin SDK: the client shows a plugin, loaded with MEF,
// beside a list of units. Cameras are devices and are not rebuilt: an open video with original
// media sends a video frame, with its camera's codec, and an audio frame about once a second,
// stamped with the current time, off the UI thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Timer = System.Threading.Timer;
using Alredor.Ssm.Common.Types;
using Alredor.Ssm.Common.Types.Events;
using Alredor.Ssm.Common.Types.Media;
using Alredor.Ssm.Common.Types.Units;
using Alredor.Ssm.Sdk.Extension;
using Alredor.Ssm.Sdk.Extension.Services;

[assembly: InternalsVisibleTo("MediaChecker.Tests")]

namespace Alredor.Ssm.Sdk.Extension
{
    [InheritedExport]
    public abstract class Plugin : UserControl
    {
        public event EventHandler<PluginCancelEventArgs> BeforePluginStart;

        public abstract PluginDescriptor Descriptor { get; }

        public abstract void SetData(string id, string password, string ip, string port, string customizingText);

        internal void Start()
        {
            var e = new PluginCancelEventArgs();
            this.BeforePluginStart?.Invoke(this, e);
            if (!e.Cancel)
            {
                this.StartPlugin();
            }
        }

        // The client calls these two.
        protected internal abstract void OnMediaReceived(SsmMedia ssmMedia);

        protected internal abstract void OnSsmUnitSelected(SsmUnit ssmUnit);

        protected abstract void OnEventReceived(SsmEvent evtObj);

        protected abstract void StartPlugin();

        protected abstract void StopPlugin();
    }

    public class PluginCancelEventArgs : CancelEventArgs
    {
    }

    public class PluginDescriptor
    {
        public readonly string Name, Description;
        public readonly Version Version;
        public readonly PluginVendor Vendor;

        public PluginDescriptor(string name, Version version, PluginVendor vendor, string description)
        {
            this.Name = name;
            this.Version = version;
            this.Vendor = vendor;
            this.Description = description;
        }
    }

    public class PluginVendor
    {
        public string Name, Company, Email, Contact, Url;
    }
}

namespace Alredor.Ssm.Sdk.Extension.Services
{
    public class ExtensionMediaService
    {
        private readonly IDictionary<uint, string> codecs;

        private readonly Dictionary<uint, Timer> videos = new Dictionary<uint, Timer>();

        private uint lastRendererID;

        public ExtensionMediaService(IDictionary<uint, string> codecs)
        {
            this.codecs = codecs;
        }

        public event Action<SsmMedia> MediaReceived;

        public uint ShowVideo(uint unitId, bool original)
        {
            lock (this.videos)
            {
                // Never 0: the plugin takes 0 for no open video.
                var rendererID = ++this.lastRendererID;
                var codec = this.codecs[unitId];
                this.videos[rendererID] = original ? new Timer(state => this.Send(rendererID, codec), null, 0, 1000) : null;
                return rendererID;
            }
        }

        public void CloseVideo(uint rendererID)
        {
            lock (this.videos)
            {
                this.videos[rendererID]?.Dispose();
                this.videos.Remove(rendererID);
            }
        }

        private void Send(uint rendererID, string codec)
        {
            lock (this.videos)
            {
                // A tick that raced a close sends nothing.
                if (this.videos.ContainsKey(rendererID))
                {
                    var time = DateTime.Now;
                    this.MediaReceived(new SsmMedia { Frame = new SsmFrame { MediaType = MEDIA_TYPE.MediaTypeVideo, CodecType = codec, Time = time } });
                    this.MediaReceived(new SsmMedia { Frame = new SsmFrame { MediaType = MEDIA_TYPE.MediaTypeAudio, Time = time } });
                }
            }
        }
    }
}

namespace Alredor.Ssm.Common.Types
{
    public enum MEDIA_TYPE
    {
        MediaTypeVideo,
        MediaTypeAudio
    }
}

namespace Alredor.Ssm.Common.Types.Media
{
    public class SsmMedia
    {
        public SsmFrame Frame;
    }

    public class SsmFrame
    {
        public MEDIA_TYPE MediaType;
        public string CodecType;
        public DateTime Time;
    }
}

namespace Alredor.Ssm.Common.Types.Units
{
    public class SsmUnit
    {
        public uint UnitId;

        // A property: the client's unit list shows it.
        public string Name { get; set; }
    }

    public class SsmCamera : SsmUnit
    {
    }
}

namespace Alredor.Ssm.Common.Types.Events
{
    public class SsmEvent
    {
    }
}

namespace Alredor.Ssm.Client
{
    public static class SsmClient
    {
        // Arguments: the plugin folder and the units file.
        [STAThread]
        public static void Main(string[] args)
        {
            var codecs = new Dictionary<uint, string>();
            var units = new ListBox { Dock = DockStyle.Left, DisplayMember = "Name" };
            foreach (var line in File.ReadAllLines(args[1]))
            {
                var fields = line.Split(' ');
                var unit = fields[0] == "camera" ? new SsmCamera() : new SsmUnit();
                unit.UnitId = uint.Parse(fields[1]);
                unit.Name = fields[2];
                if (unit is SsmCamera)
                {
                    codecs[unit.UnitId] = fields[3];
                }

                units.Items.Add(unit);
            }

            var plugin = Load(args[0], new ExtensionMediaService(codecs));
            var descriptor = plugin.Descriptor;
            var window = new Form { Width = 1000, Height = 450 };
            window.Text = string.Join(" - ", descriptor.Name, descriptor.Version, descriptor.Vendor.Name, descriptor.Description);
            plugin.Dock = DockStyle.Fill;
            window.Controls.Add(plugin);
            window.Controls.Add(units);
            window.Shown += (sender, e) => plugin.Start();
            units.SelectedIndexChanged += (sender, e) => plugin.OnSsmUnitSelected((SsmUnit)units.SelectedItem);
            Application.Run(window);
        }

        public static Plugin Load(string folder, ExtensionMediaService mediaService)
        {
            var container = new CompositionContainer(new DirectoryCatalog(Path.GetFullPath(folder)));
            container.ComposeExportedValue(mediaService);
            var plugin = container.GetExportedValue<Plugin>();
            mediaService.MediaReceived += plugin.OnMediaReceived;
            return plugin;
        }
    }
}

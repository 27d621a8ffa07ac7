using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;

using Lumos.GUI.Connection;
using System.Windows.Forms;
using System.Drawing;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.DefaultConfiguration;
using Lumos.GUI.Facade.GUISession;
namespace Lumos.GUI.Windows.LiveView
{
    public class LiveViewMetadata : IConfigurable, IEquatable<LiveViewMetadata>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LiveViewMetadata"/> class.
        /// </summary>
        public LiveViewMetadata(String id) : this(id, new GuiLiveViewConfiguration())
        {
            try {
            // default from config
            ISessionFacade session = ConnectionManager.getInstance().GuiSession;
            IDefaultConfigurationFacade defaultConfig = session.GetProjectDefaultConfiguration("Stageview");
            ParameterCopyUtil.CopyParameter(_configuration.Parameters, p => defaultConfig.getParameter(p),
                (p, o) =>
                {
                   _configuration.setParameter(p, o);
                });
            } catch (NotConnectedException ) {}
        }
        
        private readonly string liveViewId;

        /// <summary>
        /// Occurs when [name changed].
        /// </summary>
        public event EventHandler<LiveViewMetadataEventArgs> NameChanged;

        /// <summary>
        /// Occurs when [background changed].
        /// </summary>
        public event EventHandler<LiveViewMetadataEventArgs> BackgroundChanged;

        /// <summary>
        /// Occurs when [background layout changed].
        /// </summary>
        public event EventHandler<LiveViewMetadataEventArgs> BackgroundLayoutChanged;

        /// <summary>
        /// Occurs when [device added].
        /// </summary>
        public event EventHandler<LiveViewMetadataEventArgs> DeviceAdded;

        /// <summary>
        /// Occurs when [device removed].
        /// </summary>
        public event EventHandler<LiveViewMetadataEventArgs> DeviceRemoved;

        /// <summary>
        /// Occurs when [device group added].
        /// </summary>
        public event EventHandler<LiveViewMetadataEventArgs> DeviceGroupAdded;

        /// <summary>
        /// Occurs when [device group removed].
        /// </summary>
        public event EventHandler<LiveViewMetadataEventArgs> DeviceGroupRemoved;

        /// <summary>
        /// Occurs when [options changed].
        /// </summary>
        public event EventHandler<LiveViewMetadataEventArgs> OptionsChanged;


        public event EventHandler GridSpaceChanged;

        public event EventHandler BeamDisplayTypeChanged;

        public event EventHandler ColorChanged;

        public event EventHandler ParameterChanged;
        /// <summary>
        /// Liste aller Geräte.
        /// </summary>
        private readonly Dictionary<string, LiveViewDeviceMetadata> deviceIcons = new Dictionary<string, LiveViewDeviceMetadata>();

        // List of LiveViewDeviceGroupIcons the LiveView contains.
        /// <summary>
        /// Liste aller Gerätegruppen.
        /// </summary>
        private readonly Dictionary<string, LiveViewDeviceGroupMetadata> deviceGroupIcons = new Dictionary<string, LiveViewDeviceGroupMetadata>();

        
        public LiveViewMetadata(String id, GuiLiveViewConfiguration config)
        {
            if (id == null) throw new ArgumentNullException("id");
            if (config == null) throw new ArgumentNullException("config");
            this.liveViewId = id;
            this._configuration = config;
            _configuration.PropertyChanged += configuration_PropertyChanged;
        }

        void configuration_PropertyChanged(object sender, org.symefen.lumos.Kernel.Naming.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Name":
                    OnNameChanged(new LiveViewMetadataEventArgs(Name));
                    break;
                case "Background":
                    OnBackgroundChanged(new LiveViewMetadataEventArgs(Background));
                    break;
                case "BackgroundLayout":
                    OnBackgroundLayoutChanged(new LiveViewMetadataEventArgs(BackgroundLayout));
                    break;
                case "Options":
                    OnOptionsChanged(new LiveViewMetadataEventArgs(Options));
                    break;
                case "GridSpace":
                    OnGridSpaceChanged(EventArgs.Empty);
                    break;
                case "BeamDisplayType":
                    OnBeamDisplayTypeChanged(EventArgs.Empty);
                    break;
                case "ForeColor":
                case "ForeColorSelected":
                case "BackColor":
                case "BackColorSelected":
                case "BackColorRelatedSelected":
                    OnColorChanged(EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// Gets the live view ID.
        /// </summary>
        /// <value>
        /// The live view ID.
        /// </value>
        public string LiveViewID
        {
            get { return liveViewId; }
        }

        private readonly GuiLiveViewConfiguration _configuration;

        public GuiLiveViewConfiguration Configuration
        {
            get { return _configuration; }
        }

        /// <summary>
        /// Gets or sets the live view name.
        /// </summary>
        /// <value>
        /// The live view name.
        /// </value>
        public String Name
        {
            get { return _configuration.Name; }
            set { _configuration.Name = value; }
        }

        /// <summary>
        /// Gets or sets the background image.
        /// </summary>
        /// <value>
        /// The background image.
        /// </value>
        public String Background
        {
            get { return _configuration.Background; }
            set { _configuration.Background= value; }
        }


        public ImageLayout BackgroundLayout
        {
            get { return _configuration.BackgroundLayout; }
            set { _configuration.BackgroundLayout = value; }
        }


        public ELiveViewOptions Options
        {
            get { return _configuration.Options; }
            set
            {
                _configuration.Options = value;
            }
        }

        public bool HasOption(ELiveViewOptions option)
        {
            return _configuration.HasOption(option);
        }

        public void SetOption(ELiveViewOptions option)
        {
            _configuration.SetOption(option);
        }

        public void ClearOption(ELiveViewOptions option)
        {
            _configuration.ClearOption(option);
        }


        public double GridSpace
        {
            get { return _configuration.GridSpace; }
            set { _configuration.GridSpace = value; }
        }


        public String BeamDisplayType
        {
            get { return _configuration.BeamDisplayType; }
            set { _configuration.BeamDisplayType = value; }
        }


        public Color ForeColor
        {
            get { return _configuration.ForeColor; }
            set { _configuration.ForeColor = value; }
        }


        public Color ForeColorSelected
        {
            get { return _configuration.ForeColorSelected; }
            set { _configuration.ForeColorSelected = value; }
        }


        public Color BackColor
        {
            get { return _configuration.BackColor; }
            set { _configuration.BackColor = value; }
        }

        public Color BackColorSelected
        {
            get { return _configuration.BackColorSelected; }
            set { _configuration.BackColorSelected = value; }
        }



        public Color BackColorRelatedSelected
        {
            get { return _configuration.BackColorRelatedSelected; }
            set { _configuration.BackColorRelatedSelected = value; }
        }

        /// <summary>
        /// Gets or sets the index of the order.
        /// </summary>
        /// <value>
        /// The index of the order.
        /// </value>
        public int? OrderIndex { get; set; }

        #region structure
        /// <summary>
        /// Gets all live view device icons.
        /// </summary>
        /// <value>
        /// The live view device icons.
        /// </value>
        public ReadOnlyCollection<LiveViewDeviceMetadata> Devices
        {
            get
            {
                return deviceIcons.Values.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Gets a live view device icon by ID.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <returns></returns>
        public LiveViewDeviceMetadata GetDeviceByID(string deviceId)
        {
            if (deviceIcons.ContainsKey(deviceId))
                return deviceIcons[deviceId];
            return null;
        }

        /// <summary>
        /// Gets all device group icons.
        /// </summary>
        /// <value>
        /// The device group icons.
        /// </value>
        public ReadOnlyCollection<LiveViewDeviceGroupMetadata> DeviceGroups
        {
            get
            {
                return deviceGroupIcons.Values.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Gets a live view device group icon by ID.
        /// </summary>
        /// <param name="deviceGroupId">The device group id.</param>
        /// <returns></returns>
        public LiveViewDeviceGroupMetadata GetDeviceGroupByID(string deviceGroupId)
        {
            if (deviceGroupIcons.ContainsKey(deviceGroupId))
                return deviceGroupIcons[deviceGroupId];
            return null;
        }


        /// <summary>
        /// Adds a live view device icon.
        /// </summary>
        /// <param name="device">The device icon.</param>
        /// <returns></returns>
        public bool AddDevice(LiveViewDeviceMetadata device)
        {
            lock (deviceIcons)
            {
                if (!deviceIcons.ContainsKey(device.DeviceID))
                {
                    deviceIcons.Add(device.DeviceID, device);
                    if (DeviceAdded != null)
                        DeviceAdded(this, new LiveViewMetadataEventArgs(device));
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Removes a live view device icon.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <returns></returns>
        public bool RemoveDevice(string deviceId)
        {
            lock (deviceIcons)
            {
                if (deviceIcons.ContainsKey(deviceId))
                {
                    var e = deviceIcons[deviceId];
                    deviceIcons.Remove(deviceId);
                    if (DeviceRemoved != null)
                        DeviceRemoved(this, new LiveViewMetadataEventArgs(e));
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Adds a live view device group icon.
        /// </summary>
        /// <param name="deviceGroup">The device group icon.</param>
        /// <returns></returns>
        public bool AddDeviceGroup(LiveViewDeviceGroupMetadata deviceGroup)
        {
            lock (deviceGroupIcons)
            {
                if (!deviceGroupIcons.ContainsKey(deviceGroup.DeviceGroupID))
                {
                    deviceGroupIcons.Add(deviceGroup.DeviceGroupID, deviceGroup);
                    if (DeviceGroupAdded != null)
                        DeviceGroupAdded(this, new LiveViewMetadataEventArgs(deviceGroup));
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Removes a live view device group icon.
        /// </summary>
        /// <param name="deviceGroupId">The device group id.</param>
        /// <returns></returns>
        public bool RemoveDeviceGroup(string deviceGroupId)
        {
            lock (deviceGroupIcons)
            {
                if (deviceGroupIcons.ContainsKey(deviceGroupId))
                {
                    var e = deviceGroupIcons[deviceGroupId];
                    deviceGroupIcons.Remove(deviceGroupId);
                    if (DeviceGroupRemoved != null)
                        DeviceGroupRemoved(this, new LiveViewMetadataEventArgs(e));
                    return true;
                }
                return false;
            }
        }

        #endregion


        #region overrides

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as LiveViewMetadata);
        }

        public bool Equals(LiveViewMetadata m)
        {
            return m != null && object.Equals(m.LiveViewID, LiveViewID);
        }

        public override int GetHashCode()
        {
            return LiveViewID.GetHashCode();
        }

        #endregion

        #region OnEvents

        /// <summary>
        /// Raises the <see cref="E:NameChanged" /> event.
        /// </summary>
        /// <param name="args">The <see cref="LiveViewMetadataEventArgs"/> instance containing the event data.</param>
        protected virtual void OnNameChanged(LiveViewMetadataEventArgs args)
        {
            if (NameChanged != null)
                NameChanged(this, args);
        }

        /// <summary>
        /// Raises the <see cref="E:BackgroundChanged" /> event.
        /// </summary>
        /// <param name="args">The <see cref="LiveViewMetadataEventArgs"/> instance containing the event data.</param>
        protected virtual void OnBackgroundChanged(LiveViewMetadataEventArgs args)
        {
            if (BackgroundChanged != null)
                BackgroundChanged(this, args);
        }

        /// <summary>
        /// Raises the <see cref="E:BackgroundLayoutChanged" /> event.
        /// </summary>
        /// <param name="args">The <see cref="LiveViewMetadataEventArgs"/> instance containing the event data.</param>
        protected virtual void OnBackgroundLayoutChanged(LiveViewMetadataEventArgs args)
        {
            if (BackgroundLayoutChanged != null)
                BackgroundLayoutChanged(this, args);
        }

        /// <summary>
        /// Raises the <see cref="E:OptionsChanged" /> event.
        /// </summary>
        /// <param name="args">The <see cref="LiveViewMetadataEventArgs"/> instance containing the event data.</param>
        protected virtual void OnOptionsChanged(LiveViewMetadataEventArgs args)
        {
            if (OptionsChanged != null)
                OptionsChanged(this, args);
        }

        protected virtual void OnGridSpaceChanged(EventArgs args)
        {
            if (GridSpaceChanged != null)
                GridSpaceChanged(this, args);
        }

        protected virtual void OnBeamDisplayTypeChanged(EventArgs args)
        {
            if (BeamDisplayTypeChanged != null)
                BeamDisplayTypeChanged(this, args);
        }

        protected virtual void OnColorChanged(EventArgs args)
        {
            if (ColorChanged != null)
                ColorChanged(this, args);
        }
        #endregion

        string IConfigurable.ConfigName
        {
            get { return Name; }
        }

        IEnumerable<GenericParameter> IConfigurable.ConfigParameters
        {
            get { return _configuration.Parameters; }
        }

        object IConfigurable.getConfigParameter(GenericParameter para)
        {
            return _configuration.getParameter(para);
        }

        void IConfigurable.setConfigParameter(GenericParameter para, object value)
        {
            bool changed = _configuration.setParameter(para, value);
            if (changed)
                ParameterChanged?.Invoke(this, EventArgs.Empty);
        }

        bool IConfigurable.testConfigParameter(GenericParameter para, object value)
        {
            return _configuration.testParameter(para, value);
        }
    }
}

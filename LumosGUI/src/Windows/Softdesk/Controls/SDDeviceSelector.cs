/*
 * Lets a softdesk user pick one device from the current GUI session and publishes the picked
 * device's ID as this control's link value. An incoming link value is parsed into a list of IDs
 * that limits which session devices are offered. The list is rebuilt from the session each time
 * the drop-down opens, so a new filter shows up on the next opening. The popup's search box
 * narrows the rebuilt list by name. Each listed DeviceWrapper holds a reference back to the
 * selector, so choosing it writes SelectedDevice, raises the link change and closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.src.Windows.Softdesk;
using Lumos.GUI.Connection;
using Lumos.GUI.Windows.Softdesk.Designer;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Devices;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    public partial class SDDeviceSelector : AbstractSDControl
    {
        private DeviceWrapper _selectedDevice;
        private List<DeviceWrapper> devices;
        public DeviceWrapper SelectedDevice { get { return _selectedDevice; } set { SetProperty(ref _selectedDevice, value); } }

        /// <summary>
        /// Rebuilds the offered list from the session's devices, wrapping each one in a new
        /// DeviceWrapper. With no filter every device is kept; otherwise only devices whose ID
        /// exactly matches an entry in _preFilteredList are kept.
        /// </summary>
        private void UpdateDevicelist()
        {
            var dwList = new List<DeviceWrapper>();
            ConnectionManager.getInstance().GuiSession.Devices.ForEach(n =>
            {
                if (_preFilteredList == null)
                {
                    dwList.Add(new DeviceWrapper(n, this));
                    return;
                }
                if (_preFilteredList.Contains(n.ID))
                {
                    dwList.Add(new DeviceWrapper(n, this));
                }
            });
            // Replaces the cached list that the search box filters, so a search typed afterwards
            // works on the refreshed set.
            devices = dwList;
            DevicesListControl.ItemsSource = devices;
        }

        /// <summary>
        /// Null means no filtering; only SetLinkValue changes it.
        /// </summary>
        private List<string> _preFilteredList = null;

        public SDDeviceSelector(string id = null) : base(id)
        {
            InitializeComponent();
            UpdateDevicelist();
            DevicesListControl.ItemsSource = devices;
           
        }

        public override string Type { get => ControlFactory.DEVICE_SELECTOR; }

        public override ESDControlType SDControlType { get => ESDControlType.Selector; }

        public override bool IsSourceControl
        {
            get => true;
        }

        public override bool IsSinkControl
        {
            get => true;
        }


        public override object MaxLinkValue { get => new List<string>(); }
        public override object MinLinkValue { get => null; }

        protected override object GetLinkValueInternal()
        {
            // Null while nothing has been picked.
            return SelectedDevice?.Id;
        }

        public override void SetLinkValue(object newValue)
        {
            // A null or empty value lifts the filter, so every session device is offered again on
            // the next refresh.
            if (string.IsNullOrEmpty(newValue?.ToString()))
            {
                _preFilteredList= null;
                return; 
            }
               
            // Spaces are removed and commas are treated like semicolons, so "d1, d2;d3" becomes
            // "d1;d2;d3" and then the IDs d1, d2 and d3.
            var s = newValue.ToString().Replace(" ","");
            s = s.Replace(",", ";"); 
            _preFilteredList = s.Split(';').ToList();
        }


        #region Selection List Popup

        private void Searchbox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Searchbox.Text))
                DevicesListControl.ItemsSource = devices;
            else
            {
                // Case-insensitive substring match on the device name, e.g. typing "PAR" keeps
                // "Front par 2".
                var devicesList = devices.Where(n => n.Name.ToLower().Contains(Searchbox.Text.ToLower()));
                DevicesListControl.ItemsSource = devicesList;
            }
        }

        private void DropDownButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The popup only toggles outside edit mode. The list is refreshed before each toggle,
            // so filter and session changes apply.
            if (!ParentSoftdesk.IsEditMode)
            {
                UpdateDevicelist();
                SelectionPopup.IsOpen = !SelectionPopup.IsOpen;
            }
            
        }

        private void DropDownButton_TouchDown(object sender, TouchEventArgs e)
        {
            if (!ParentSoftdesk.IsEditMode)
            {
                UpdateDevicelist();
                SelectionPopup.IsOpen = !SelectionPopup.IsOpen;
                // Marking the touch handled keeps WPF from promoting it to mouse input, so the
                // click handler does not toggle the popup a second time.
                e.Handled = true;
            }
                
            
        }

        #endregion
        #region Selection List Items

        /// <summary>
        /// One list entry. ID, name and DMX address text are copied from the facade when the entry
        /// is built and are not refreshed afterwards; Facade keeps the source object.
        /// </summary>
        public class DeviceWrapper : Notifyable
        {
            private string _id;
            private SDDeviceSelector _fireringControl;
            private string _name;
            private string _address;

            public string Id
            {
                get { return _id; }
                set { SetProperty(ref _id, value); }
            }

            public string Name
            {
                get { return _name; }
                set { SetProperty(ref _name, value); }
            }

            public string Address
            {
                get { return _address; }
                set { SetProperty(ref _address, value); }
            }

            public IDeviceFacade Facade { get; set; }

            public DeviceWrapper(IDeviceFacade facade, SDDeviceSelector fireringControl)
            {
                _fireringControl = fireringControl;
                Id = facade.ID;
                Name = facade.Name;
                Address = facade.GetDmxAddress().ToString();
                this.Facade = facade;
            }

            public void Select()
            {
                // SelectedDevice is set before OnLinkValueChanged, so a read of the link value
                // after the change already returns this Id. The chosen entry then becomes the
                // DataContext of the selected-device display.
                _fireringControl.SelectedDevice = this;
                _fireringControl.OnLinkValueChanged();
                _fireringControl.SelectionPopup.IsOpen = false;
                _fireringControl.SelectedDeviceItem.DataContext = this;
            }
        }

        #endregion
    }
}

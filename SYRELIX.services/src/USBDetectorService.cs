/*
 * Watches WMI for USB controller device associations being created or deleted. Each change is
 * forwarded two ways: a Prism aggregator event carrying "connected" or "disconnected", and a plain
 * .NET event with an empty string. The constructor builds both watchers and starts them at once,
 * so detection runs from construction until Stop. Handlers run on the watcher's callback thread,
 * not on the thread that created the service.
 */
using System;
using System.Management;
using System.Threading;
using SYRELIX.infrastructure;
using SYRELIX.services.Interfaces;
using SYRELIX.services.Events;
using Microsoft.Practices.Prism.Events;

namespace SYRELIX.services
{
    public class USBDetectorService : IUSBDetectorService
    {
        public delegate void UsbAddedHandler(object sender, string dependentString);
        public delegate void UsbRemovedHandler(object sender, string dependentString);

        private ManagementEventWatcher _mEventWatcherAdd;
        private ManagementEventWatcher _mEventWatcherRemove;
        public bool New_USBState;

        private readonly IEventAggregator _eventAggregator;

        public USBDetectorService(IEventAggregator eventAggregator)
        {
            Watcher.AssertNotNull(() => eventAggregator);

            _eventAggregator = eventAggregator;
            // Both watchers must be built before Start below, because Start calls Start on both
            // fields.
            InitAddHandler();
            InitRemoveHandler();
            Start(true, true);
        }

        public event UsbRemovedHandler USBDeviceRemovedEvent;
        public event UsbAddedHandler USBDeviceAddedEvent;

        /// <summary>
        /// Each flag controls only its own watcher. For example, Start(true, false) listens for
        /// arrivals only.
        /// </summary>
        public void Start(bool enableAddHandler, bool enableRemoveHandler)
        {
            if (enableAddHandler)
                _mEventWatcherAdd.Start();

            if (enableRemoveHandler)
                _mEventWatcherRemove.Start();
        }

        /// <summary>
        /// The null checks let Stop run even when an Init method failed before it assigned its
        /// watcher.
        /// </summary>
        public void Stop()
        {
            if (_mEventWatcherAdd != null)
                _mEventWatcherAdd.Stop();
            if (_mEventWatcherRemove != null)
                _mEventWatcherRemove.Stop();
        }

        private void InitAddHandler()
        {
            try
            {
                var scope = new ManagementScope(@"root\CIMV2");
                scope.Options.EnablePrivileges = true; //sets required privilege

                WqlEventQuery query = new WqlEventQuery();

                query.EventClassName = "__InstanceCreationEvent";
                // WMI polls for new instances every second, so an arrival can be reported up to
                // about one second late.
                query.WithinInterval = new TimeSpan(0, 0, 1);
                // Matches the association class that links USB controllers to devices. Each new
                // association instance raises one event.
                query.Condition = "TargetInstance ISA 'Win32_USBControllerDevice'";

                _mEventWatcherAdd = new ManagementEventWatcher(scope, query);
                _mEventWatcherAdd.EventArrived += UsbDeviceAdded;
            }
            catch (Exception e)
            {
                // Errors are only written to the console, and the service carries on without
                // arrival detection.
                Console.WriteLine(e.Message);
                if (_mEventWatcherAdd != null)
                    _mEventWatcherAdd.Stop();
            }
        }

        private void InitRemoveHandler()
        {
            try
            {
                var scope = new ManagementScope(@"root\CIMV2");
                scope.Options.EnablePrivileges = true; //sets required privilege

                WqlEventQuery query = new WqlEventQuery();

                query.EventClassName = "__InstanceDeletionEvent";
                // Uses the same one-second polling and class filter, but for deleted association
                // instances.
                query.WithinInterval = new TimeSpan(0, 0, 1);
                query.Condition = "TargetInstance ISA 'Win32_USBControllerDevice'";

                _mEventWatcherRemove = new ManagementEventWatcher(scope, query);
                _mEventWatcherRemove.EventArrived += UsbDeviceRemoved;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                if (_mEventWatcherRemove != null)
                    _mEventWatcherRemove.Stop();
            }
        }

        private void UsbDeviceAdded(object sender, EventArrivedEventArgs e)
        {
            // Publishing is delayed by 400 ms in total, and the WMI callback thread is blocked for
            // that time.
            Thread.Sleep(200);
            Thread.Sleep(200);
            _eventAggregator.GetEvent<ConnectedUSBDeviceEvent>().Publish("connected");
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot null it out.
            UsbAddedHandler temp = USBDeviceAddedEvent;
            if (temp != null)
                temp(this, string.Empty);
        }

        private void UsbDeviceRemoved(object sender, EventArrivedEventArgs e)
        {
            // Unlike the add path, the plain event fires first and the aggregator event follows
            // after a 200 ms delay.
            UsbRemovedHandler temp = USBDeviceRemovedEvent;
            if (temp != null)
            temp(this, string.Empty);
            Thread.Sleep(200);
            _eventAggregator.GetEvent<ConnectedUSBDeviceEvent>().Publish("disconnected");
        }

        /// <summary>
        /// Diagnostic helper that queries Win32_USBHub once and prints each hub's DeviceID,
        /// PNPDeviceID and Description to the console. It touches no instance state.
        /// </summary>
        public static void GetUsbDevices()
        {
            ManagementObjectCollection collection;
            // The searcher is disposed right after Get, while the returned collection is
            // enumerated later and disposed explicitly.
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
                collection = searcher.Get();
            foreach (var device in collection)
            {
                Console.WriteLine("DeviceID:" + (string)device.GetPropertyValue("DeviceID"));
                Console.WriteLine("PNPDeviceID:" + (string)device.GetPropertyValue("PNPDeviceID"));
                Console.WriteLine("Description:" + (string)device.GetPropertyValue("Description"));
            }
            collection.Dispose();
        }
    }
}

/*
 * Lists the device kinds the engine manages and defines the descriptor it hands to adapters and
 * commands. Through the interface, outside code can set only UniqueId and CreatedByAdapter. The
 * class also gives SendNotificationsToAllAdapters a public setter, and every other member has an
 * internal setter, so only this assembly fills in type, owner, start state, extensions and
 * properties sections.
 */
using System;

namespace LORRIVEX.Comms.AccessEngine.Data
{
    /// <summary>
    /// The device kinds the engine can manage, grouped by family.
    /// </summary>
    public enum ManagedDeviceType
    {
        /// <summary>
        /// Members take implicit values from 0 upward in declaration order, so inserting or
        /// reordering them changes the numbers of later kinds; LORRIVEXAccess, at 0, is also the
        /// default value.
        /// </summary>
        LORRIVEXAccess,
        LORRIVEXCash,
        LORRIVEXCentral,
        LORRIVEXInfo,
        LORRIVEXReturn,
        LORRIVEXTime,
        LORRIVEXVending6100Galdaza,
        LORRIVEXVendo,
        /// <summary>
        /// The kinds up to here match the terminal families named in IFunlineEventSection; the
        /// example program builds a LORRIVEXAccess device with CreateFunlineDevice.
        /// </summary>
        LORRIVEXVending6100,
        /// <summary>
        /// GATSTX70 is the terminal named throughout IAccessEventSection.
        /// </summary>
        GATSTX70,
        LORRIVEXWriter5200,
        LORRIVEXWriter5250,
        LORRIVEXWriter5300,
        LORRIVEXWriter5310,
        LORRIVEXWriter5350,
        LORRIVEXWriter6000F,
        LORRIVEXWriter6000I,
        ExternalwriterLORRIVEX,
        ExternalIO_055,
        Mobile
    }

    /// <summary>
    /// Descriptor of one managed device. Only the extension and properties section of the
    /// device's family are set; the others stay null.
    /// </summary>
    public interface IDeviceInformation
    {
        string UniqueId { get; set; }

        Guid CreatedByAdapter { get; set; }

        ManagedDeviceType DeviceType { get; }

        string OwnerClientName { get; }

        bool WasDeviceStarted { get; }

        /// <summary>
        /// Read-only here but publicly settable on DeviceInformation, so only code holding the
        /// class type can change it.
        /// </summary>
        bool SendNotificationsToAllAdapters { get; }

        IDeviceInformationFunline FunlineDeviceExtension { get; }

        IDeviceInformationAccess AccessDeviceExtension { get; }

        IDeviceInformationCardReader CardReaderDeviceExtension { get; }

        IDeviceInformationNetWriter NetWriterDeviceExtension { get; }

        IDeviceInformationGATIO055 GATIO055DeviceExtension { get; }

        /// <summary>
        /// There are six extension properties but five properties sections: mobile devices have an
        /// extension and no properties section.
        /// </summary>
        IDeviceInformationMobile MobileDeviceExtension { get; }

        IFunlinePropertiesSection FunlinePropertiesSection { get; }

        IAccessPropertiesSection AccessPropertiesSection { get; }

        ICardReaderPropertiesSection CardReaderPropertiesSection { get; }

        INetWriterPropertiesSection NetWriterPropertiesSection { get; }

        IGATIO055PropertiesSection GATIO055PropertiesSection { get; }
    }

    /// <summary>
    /// Built by the engine's Create*Device methods. Equality is reference equality, which the
    /// engine's dictionaries rely on.
    /// </summary>
    public class DeviceInformation : IDeviceInformation
    {
        public string UniqueId { get; set; }

        public Guid CreatedByAdapter { get; set; }

        public ManagedDeviceType DeviceType { get; internal set; }

        public string OwnerClientName { get; internal set; }

        /// <summary>
        /// Internal setter: adapters read it, as the example program does after starting a device,
        /// but cannot set it.
        /// </summary>
        public bool WasDeviceStarted { get; internal set; }

        public bool SendNotificationsToAllAdapters { get; set; }

        public IDeviceInformationFunline FunlineDeviceExtension { get; internal set; }

        public IDeviceInformationAccess AccessDeviceExtension { get; internal set; }

        public IDeviceInformationCardReader CardReaderDeviceExtension { get; internal set; }

        public IDeviceInformationNetWriter NetWriterDeviceExtension { get; internal set; }

        public IDeviceInformationGATIO055 GATIO055DeviceExtension { get; internal set; }

        public IDeviceInformationMobile MobileDeviceExtension { get; internal set; }

        public IFunlinePropertiesSection FunlinePropertiesSection { get; internal set; }

        public IAccessPropertiesSection AccessPropertiesSection { get; internal set; }

        public ICardReaderPropertiesSection CardReaderPropertiesSection { get; internal set; }

        public INetWriterPropertiesSection NetWriterPropertiesSection { get; internal set; }

        public IGATIO055PropertiesSection GATIO055PropertiesSection { get; internal set; }
    }
}

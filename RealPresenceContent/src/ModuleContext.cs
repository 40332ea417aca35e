/*
 * Gives the program one place to reach its managers: each is built by a Lazy<T> factory the first
 * time its property is read, and that same object is returned afterwards. Creating Instance
 * constructs none of them, so managers come into being in order of first use; SharingManager's
 * constructor reads HendrixManager and so creates it.
 */
using System;
using RealPresenceContent.Model.DataCollection;
using RealPresenceContent.Model.GsHdxDevice;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.Model.Legacy;
using RealPresenceContent.Model.PairHistory;
using RealPresenceContent.Model.Pholio;
using RealPresenceContent.Model.SmartPairing;

namespace RealPresenceContent
{
    /// <summary>
    /// Creates each manager once, on first use, and holds it for the program's lifetime.
    /// </summary>
    public class ModuleContext
    {
        public static ModuleContext Instance { get; } = new ModuleContext();

        /// <summary>
        /// Lazy&lt;T&gt; is thread-safe by default, so concurrent first reads run a factory once;
        /// if a factory throws, that exception is cached and thrown again on every later read.
        /// </summary>
        private readonly Lazy<IHendrixManager> m_hendrixManager = new Lazy<IHendrixManager>(() => new HendrixManager());
        private readonly Lazy<HistoryPairManager> m_historyPairManager = new Lazy<HistoryPairManager>(() => new HistoryPairManager());
        private readonly Lazy<IDataCollectionManager> m_dataCollectionManager = new Lazy<IDataCollectionManager>(() => new DataCollectionManager());
        private readonly Lazy<ILegacyManager> m_legacyManager = new Lazy<ILegacyManager>(() => new LegacyManager());
        private readonly Lazy<IGsHdxDeviceManager> m_gsHdxDeviceManager = new Lazy<IGsHdxDeviceManager>(() => new GsHdxDeviceManager());
        private readonly Lazy<LocalPairManager> m_localPairManager = new Lazy<LocalPairManager>(() => new LocalPairManager());

        private ModuleContext()
        {
        }

        public PholioManager PholioManager
        {
            // Unlike the others, this is not held here but taken from PholioManager's own
            // singleton.
            get { return PholioManager.Instance; }
        }

        /// <summary>
        /// Typed as the interface; the concrete HendrixManager is named only in its factory above.
        /// </summary>
        public IHendrixManager HendrixManager
        {
            get { return m_hendrixManager.Value; }
        }

        public HistoryPairManager HistoryPairManager
        {
            get { return m_historyPairManager.Value; }
        }

        public IDataCollectionManager DataCollectionInfoManager
        {
            get { return m_dataCollectionManager.Value; }
        }

        public ILegacyManager LegacyManager
        {
            get { return m_legacyManager.Value; }
        }

        public IGsHdxDeviceManager GsHdxDeviceManager
        {
            get { return m_gsHdxDeviceManager.Value; }
        }

        public LocalPairManager LocalPairManager
        {
            get { return m_localPairManager.Value; }
        }

        /// <summary>
        /// Whether the room's panel of the local content can be restored from full screen.
        /// </summary>
        public bool PanelRestorable { get; set; }
    }
}

// Stand-in for the VSTO runtime (Microsoft.Office.Tools.*), which is not served on NuGet.
// Plain objects that hold what the add-in's designer code sets; the host raises Load and Click.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Microsoft.Office.Tools
{
    public interface Factory
    {
        Ribbon.RibbonFactory GetRibbonFactory();
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public interface Factory : Microsoft.Office.Tools.Factory
    {
    }

    /// <summary>The factory the host hands to the add-in.</summary>
    public class OutlookFactory : Factory
    {
        private readonly Ribbon.RibbonFactory _ribbonFactory = new Ribbon.RibbonFactory();

        public Ribbon.RibbonFactory GetRibbonFactory() => _ribbonFactory;
    }

    public interface IFormRegion
    {
    }

    public abstract class FormRegionCollectionBase : List<IFormRegion>
    {
        protected FormRegionCollectionBase(IList<IFormRegion> list) : base(list)
        {
        }
    }

    /// <summary>Base of an Outlook add-in: the host calls Startup and Shutdown.</summary>
    public abstract class OutlookAddInBase
    {
        private readonly List<IFormRegion> _formRegions = new List<IFormRegion>();

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);
        public void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        public IList<IFormRegion> GetFormRegions() => _formRegions;

        public FormRegionCollectionBase GetFormRegions(object window, Type collectionType)
            => (FormRegionCollectionBase)Activator.CreateInstance(collectionType, (IList<IFormRegion>)_formRegions);
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonUIEventArgs : EventArgs
    {
    }

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControl Control { get; set; }
    }

    public enum RibbonControlIdType
    {
        Custom,
        Office
    }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
        public string OfficeId { get; set; }
    }

    public class RibbonPosition
    {
        public string OfficeId { get; set; }
    }

    public class RibbonPositionFactory
    {
        public RibbonPosition AfterOfficeId(string officeId) => new RibbonPosition { OfficeId = officeId };
    }

    public abstract class RibbonComponent : Component
    {
        public string Name { get; set; }
        public string Label { get; set; }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }

    public abstract class RibbonControl : RibbonComponent
    {
        public bool Enabled { get; set; } = true;
    }

    public class RibbonCheckBox : RibbonControl
    {
        public bool Checked { get; set; }

        public event RibbonControlEventHandler Click;

        /// <summary>What the host does when the user clicks the box: toggle it and raise Click.</summary>
        public void PerformClick()
        {
            if (!Enabled) return;
            Checked = !Checked;
            Click?.Invoke(this, new RibbonControlEventArgs { Control = this });
        }
    }

    public class RibbonGroup : RibbonComponent
    {
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
        public RibbonPosition Position { get; set; }
    }

    public class RibbonTab : RibbonComponent
    {
        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonFactory
    {
        private readonly List<RibbonBase> _ribbons = new List<RibbonBase>();

        public RibbonPositionFactory RibbonPosition { get; } = new RibbonPositionFactory();

        public IReadOnlyList<RibbonBase> Ribbons => _ribbons;

        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonCheckBox CreateRibbonCheckBox() => new RibbonCheckBox();

        internal void Register(RibbonBase ribbon) => _ribbons.Add(ribbon);
    }

    public class RibbonBase : RibbonComponent
    {
        public RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            factory.Register(this);
        }

        public RibbonFactory Factory { get; }
        public string RibbonType { get; set; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();

        public event RibbonUIEventHandler Load;

        /// <summary>Raised by the host when the ribbon is shown.</summary>
        public void PerformLoad() => Load?.Invoke(this, new RibbonUIEventArgs());
    }

    public abstract class RibbonCollectionBase
    {
        private readonly RibbonFactory _factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            _factory = factory;
        }

        protected T GetRibbon<T>() where T : RibbonBase
        {
            foreach (var ribbon in _factory.Ribbons)
                if (ribbon is T typed) return typed;
            return null;
        }

        protected T GetRibbonContextCollection<T>(object window) where T : RibbonCollectionBase
            => (T)this;
    }
}

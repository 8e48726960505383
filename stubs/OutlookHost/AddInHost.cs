// Stands in for what Office does with a COM add-in: VSTO loads it into Outlook, and Office asks
// it for its Ribbon XML, then calls the callbacks the XML names, by name, with an IRibbonControl,
// catching and reporting what a callback throws.

namespace OutlookHost
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Xml.Linq;
    using Microsoft.Office.Core;
    using Microsoft.Office.Tools;

    public class AddInHost
    {
        public const string ComposeRibbonId = "Microsoft.Outlook.Mail.Compose";
        public const string AddInTypeName = "OutlookAddIn1.CaldeDor";

        private readonly OutlookApplication app;
        private XDocument composeRibbon;

        /// <summary>
        /// Loads the add-in into <paramref name="app"/> and runs its startup; by default the
        /// OutlookAddIn1.dll this program was built with.
        /// </summary>
        public AddInHost(OutlookApplication app, string assemblyPath = null)
        {
            this.app = app;
            AddIn = AddInLoader.Load(app, assemblyPath ?? typeof(IRibbonExtensibility).Assembly.Location, AddInTypeName);
            RibbonExtensibility = AddInLoader.GetRibbonExtensibility(AddIn) as IRibbonExtensibility;
            app.InspectorShown += inspector =>
            {
                if (!inspector.Item.Sent)
                {
                    LoadComposeRibbon();
                }
            };
        }

        public object AddIn { get; }

        public IRibbonExtensibility RibbonExtensibility { get; }

        public HostRibbonUI RibbonUI { get; } = new HostRibbonUI();

        /// <summary>
        /// Gets the compose ribbon's XML from the add-in and calls its onLoad, once, as Office does
        /// when the first compose window opens. Returns whether the add-in has a compose ribbon.
        /// </summary>
        public bool LoadComposeRibbon()
        {
            if (composeRibbon == null && RibbonExtensibility != null)
            {
                string xml = null;
                try
                {
                    xml = RibbonExtensibility.GetCustomUI(ComposeRibbonId);
                }
                catch (Exception e)
                {
                    app.Report("GetCustomUI", e);
                }
                if (string.IsNullOrEmpty(xml))
                {
                    return false;
                }
                composeRibbon = XDocument.Parse(xml);
                string onLoad = (string)composeRibbon.Root.Attribute("onLoad");
                if (onLoad != null)
                {
                    Invoke(onLoad, RibbonUI);
                }
            }
            return composeRibbon != null;
        }

        /// <summary>
        /// The compose ribbon's controls and commands as the window <paramref name="inspector"/>
        /// shows them, each asked for its label, state and image.
        /// </summary>
        public List<RibbonControlState> GetComposeControls(OutlookInspector inspector)
        {
            var states = new List<RibbonControlState>();
            if (!LoadComposeRibbon())
            {
                return states;
            }
            foreach (XElement element in composeRibbon.Descendants())
            {
                string kind = element.Name.LocalName;
                string id = (string)element.Attribute("id") ?? (string)element.Attribute("idMso");
                if (kind == "command")
                {
                    states.Add(new RibbonControlState { Kind = kind, Id = id, Label = "onAction=" + (string)element.Attribute("onAction") });
                }
                else if (kind == "group" || (id != null && element.Ancestors().Any(a => a.Name.LocalName == "group")))
                {
                    var control = new HostRibbonControl(id, inspector);
                    bool parentVisible = element.Ancestors().All(a => a.Name.LocalName != "group" || Get(a, "visible", new HostRibbonControl((string)a.Attribute("id"), inspector), true) as bool? != false);
                    states.Add(new RibbonControlState
                    {
                        Kind = kind,
                        Id = id,
                        Label = Get(element, "label", control, id) as string,
                        Visible = parentVisible && (Get(element, "visible", control, true) as bool? ?? true),
                        Enabled = Get(element, "enabled", control, true) as bool? ?? true,
                        Pressed = kind == "toggleButton" || kind == "checkBox" ? Get(element, "pressed", control, false) as bool? : null,
                        Image = DescribeImage(element, control),
                    });
                }
            }
            return states;
        }

        /// <summary>
        /// Clicks a compose control (or a repurposed built-in command) in <paramref name="inspector"/>:
        /// a toggle gets <paramref name="pressed"/> (by default the opposite of its state). Returns
        /// what happened.
        /// </summary>
        public string Click(string id, OutlookInspector inspector, bool? pressed = null)
        {
            if (!LoadComposeRibbon())
            {
                return "the add-in has no compose ribbon";
            }
            XElement element = composeRibbon.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == id || (e.Name.LocalName == "command" && (string)e.Attribute("idMso") == id));
            string onAction = (string)element?.Attribute("onAction");
            if (onAction == null)
            {
                return "no control " + id + " with an action";
            }
            var control = new HostRibbonControl(id, inspector);
            RibbonControlState state = GetComposeControls(inspector).FirstOrDefault(s => s.Id == id && s.Kind == element.Name.LocalName);
            if (state != null && (!state.Visible || !state.Enabled))
            {
                return id + " is " + (state.Visible ? "disabled" : "hidden");
            }
            switch (element.Name.LocalName)
            {
                case "toggleButton":
                case "checkBox":
                    bool value = pressed ?? !(state?.Pressed ?? false);
                    Invoke(onAction, control, value);
                    return id + (value ? " pressed" : " released");
                case "command":
                    // A repurposed command gets cancelDefault; Outlook's own command stays cancelled.
                    Invoke(onAction, control, true);
                    return id + " done";
                default:
                    Invoke(onAction, control);
                    return id + " clicked";
            }
        }

        public void Unload()
        {
            try
            {
                AddInLoader.Unload(AddIn);
            }
            catch (Exception e)
            {
                app.Report("Shutdown", e);
            }
        }

        private object Get(XElement element, string name, HostRibbonControl control, object fallback)
        {
            string fixedValue = (string)element.Attribute(name);
            if (fixedValue != null)
            {
                return fallback is bool ? (object)bool.Parse(fixedValue) : fixedValue;
            }
            string callback = (string)element.Attribute("get" + char.ToUpperInvariant(name[0]) + name.Substring(1));
            return callback != null ? Invoke(callback, control) ?? fallback : fallback;
        }

        private string DescribeImage(XElement element, HostRibbonControl control)
        {
            string imageMso = (string)element.Attribute("imageMso");
            if (imageMso != null)
            {
                return "imageMso " + imageMso;
            }
            object image = Get(element, "image", control, null);
            using (image as IDisposable)
            {
                return image is Image picture ? picture.Width + "x" + picture.Height : image?.ToString();
            }
        }

        /// <summary>
        /// Calls the public method <paramref name="callback"/> of the ribbon object that takes these
        /// arguments; what it throws is reported and null returned.
        /// </summary>
        private object Invoke(string callback, params object[] args)
        {
            MethodInfo method = RibbonExtensibility.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == callback && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                app.Log.WriteLine("[Office] The add-in has no callback " + callback + " taking " + args.Length + " argument(s).");
                return null;
            }
            try
            {
                return method.Invoke(RibbonExtensibility, args);
            }
            catch (TargetInvocationException e)
            {
                app.Report("Ribbon callback " + callback, e.InnerException);
            }
            catch (ArgumentException e)
            {
                app.Report("Ribbon callback " + callback + " (parameters do not match)", e);
            }
            return null;
        }
    }

    public class RibbonControlState
    {
        public string Kind { get; set; }

        public string Id { get; set; }

        public string Label { get; set; }

        public bool Visible { get; set; } = true;

        public bool Enabled { get; set; } = true;

        public bool? Pressed { get; set; }

        public string Image { get; set; }
    }

    public class HostRibbonControl : IRibbonControl
    {
        public HostRibbonControl(string id, object context)
        {
            Id = id;
            Context = context;
        }

        public string Id { get; }

        public object Context { get; }
    }

    /// <summary>
    /// The ribbon handed to onLoad. This stand-in asks the callbacks again whenever the ribbon is
    /// shown, so Invalidate only counts.
    /// </summary>
    public class HostRibbonUI : IRibbonUI
    {
        private int invalidations;

        public int Invalidations => invalidations;

        public void Invalidate()
        {
            Interlocked.Increment(ref invalidations);
        }
    }
}

/*
 * A logo user control that forces a full garbage collection each time it is loaded into or
 * unloaded from the visual tree; the constructor wires both lifecycle events to private handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TrueSuite.EDS;
using System.Windows.Media.Animation;
using TrueSuite.TBAUtilities;

namespace TrueSuite.FPR
{
    public partial class LogoControl : UserControl
    {
        public LogoControl()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler((sender, e) =>
            {
                LogoControlLoaded();
            });
            this.Unloaded += new RoutedEventHandler((sender, e) =>
            {
                LogoControlUnloaded();
            });
        }

        private void LogoControlLoaded()
        {
            // Any exception from the collection is swallowed, so loading the control cannot fail
            // here.
            try
            {
                GC.Collect();
            }
            catch (Exception)
            {
            }
        }

        private void LogoControlUnloaded()
        {
            try
            {
                GC.Collect();
            }
            catch (Exception)
            {
            }
        }
    }
}

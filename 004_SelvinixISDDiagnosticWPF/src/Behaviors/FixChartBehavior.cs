/*
 * Holds a LiveCharts chart's updater paused until half a second after the chart loads, when the
 * attached IsEnabled is true. Enabling pauses the updater and hooks Loaded, and Chart_Loaded
 * resumes the updater after the delay. Disabling unhooks Loaded and resumes at once. Attaching it
 * to anything other than a Chart throws.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using LiveCharts;
using LiveCharts.Wpf.Charts.Base;

namespace Selvinix.ISD.Diagnostic.WPF.Behaviors
{
    public static class FixChartBehavior
    {
        /// <summary>
        /// The default is false, so the callback first runs when true is set.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FixChartBehavior),
                new PropertyMetadata(false, IsEnabledProperty_Changed));

        public static void SetIsEnabled(Chart chart, bool value)
        {
            chart?.SetValue(IsEnabledProperty, value);
        }

        public static bool GetIsEnabled(Chart chart)
        {
            var result = (bool) chart?.GetValue(IsEnabledProperty);
            return result;
        }

        private static void IsEnabledProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Chart charts)
            {
                // Reads the new value back from the chart rather than from e.NewValue.
                if (GetIsEnabled(charts))
                {
                    // The chart is paused immediately and stays paused until Loaded fires.
                    charts.UpdaterState = UpdaterState.Paused;
                    charts.Loaded += Chart_Loaded;
                }
                else
                {
                    charts.Loaded -= Chart_Loaded;
                    charts.UpdaterState = UpdaterState.Running;
                }
            }
            else
            {
                throw new NotSupportedException($"Dieses Verhalten wird nicht für Objekte vom Typ '{d.GetType()}' unterstützt.");
            }
        }

        /// <summary>
        /// This runs each time the chart raises Loaded. Each run resumes the updater after the
        /// delay, but a reload does not pause it again.
        /// </summary>
        private static async void Chart_Loaded(object sender, RoutedEventArgs e)
        {
            var chart = (Chart) sender;
            // The await resumes on the dispatcher that raised Loaded, so UpdaterState is set on
            // the UI thread.
            await Task.Delay(TimeSpan.FromSeconds(0.5));
            chart.UpdaterState = UpdaterState.Running;
        }
    }
}

/*
 * Attaches a sensor collection to a LiveCharts CartesianChart and mirrors each sensor as an icon
 * VisualElement on the chart. When the attached value changes, Sensors_Changed disposes the old
 * collection's subscription if this chart owns it. It then subscribes to the new collection's
 * CollectionChanged events at a 250 ms sample rate, records that subscription in a static map
 * shared by all charts under one lock, and queues a rebuild on the UI thread. UpdateChart clears
 * and rebuilds every icon from the current property value, and each icon is bound to its sensor so
 * state changes show without a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Selvinix.Converters;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.WPF.Controls;
using Selvinix.ISD.Diagnostic.WPF.ViewModels;
using Selvinix.Utilities;
using LiveCharts.Wpf;

namespace Selvinix.ISD.Diagnostic.WPF.Behaviors
{
	internal class SyncOpenClosedIconsInChartWithSensorsBehavior
	{
		/// <summary>
		/// One live subscription per observed collection, with the chart it updates; entries are
		/// added and removed only under _lockObject.
		/// </summary>
		private static readonly Dictionary<INotifyCollectionChanged, (CartesianChart Chart, IDisposable Subscription)> _sensorCollectionSubscriptionMap =
			new Dictionary<INotifyCollectionChanged, (CartesianChart Chart, IDisposable Subscription)>();

		/// <summary>
		/// Serializes Sensors_Changed calls so that the check, dispose and replace steps on the
		/// shared map cannot interleave between charts.
		/// </summary>
		private static readonly object _lockObject = new object();

		/// <summary>
		/// A value that is not INotifyCollectionChanged still gets one rebuild here but no updates
		/// when its contents change later.
		/// </summary>
		public static readonly DependencyProperty SensorsProperty =
			DependencyProperty.RegisterAttached("Sensors", typeof(IEnumerable<SensorViewModel>), typeof(SyncOpenClosedIconsInChartWithSensorsBehavior), new PropertyMetadata(new PropertyChangedCallback(Sensors_Changed)));

		public static IEnumerable<SensorViewModel> GetSensors(CartesianChart chart)
		{
			return (IEnumerable<SensorViewModel>)chart.GetValue(SensorsProperty);
		}

		public static void SetSensors(CartesianChart chart, IEnumerable<SensorViewModel> sensors)
		{
			chart.SetValue(SensorsProperty, sensors);
		}

		private static void Sensors_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is CartesianChart chart)
			{
				lock (_lockObject)
				{
					// Only an old value that is both a sensor sequence and observable was
					// subscribed, so only that case can have a map entry to dispose. An entry that
					// another chart bound later belongs to that chart and stays.
					if (e.OldValue != null)
					{
						// PRQA S 3267 1
						if (e.OldValue is IEnumerable<SensorViewModel> s && e.OldValue is INotifyCollectionChanged collection
							&& _sensorCollectionSubscriptionMap.TryGetValue(collection, out var entry) && entry.Chart == chart)
						{
							// Disposing before removal stops the old collection from queuing
							// further rebuilds of this chart.
							entry.Subscription.Dispose();
							_sensorCollectionSubscriptionMap.Remove(collection);
						}
					}

					if (e.NewValue != null)
					{
						// PRQA S 3267 1
						if (e.NewValue is INotifyCollectionChanged collection)
						{
							// Sample forwards only the latest event in each 250 ms window, so a
							// burst of ten adds yields one rebuild. Its callback can run on a
							// timer thread, which is why chart work goes through DispatcherHelper.
							var subscription = Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
									h => collection.CollectionChanged += h,
									h => collection.CollectionChanged -= h
								)
								.Select(x => x.EventArgs)
								.Sample(TimeSpan.FromMilliseconds(250))
								.Subscribe(args =>
								{
									switch (args.Action)
									{
										// A Reset only clears the icons; they return on the next
										// non-Reset event or when the property changes.
										case NotifyCollectionChangedAction.Reset:
											DispatcherHelper.CheckBeginInvokeOnUI(() => chart.VisualElements.Clear());
											break;
										default:
											DispatcherHelper.CheckBeginInvokeOnUI(() => UpdateChart(chart));
											break;
									}
								});

							// If another chart already subscribed this same collection, that
							// subscription is replaced, so a collection drives only the chart that
							// bound it last.
							if (_sensorCollectionSubscriptionMap.ContainsKey(collection))
							{
								_sensorCollectionSubscriptionMap[collection].Subscription.Dispose();
								_sensorCollectionSubscriptionMap.Remove(collection);
							}

							_sensorCollectionSubscriptionMap.Add(collection, (chart, subscription));
						}
					}

					// Runs even when the new value is null, which clears the chart.
					DispatcherHelper.CheckBeginInvokeOnUI(() => UpdateChart(chart));
				}
			}
		}

		/// <summary>
		/// Reads the attached property at run time rather than taking the changed collection, so a
		/// queued rebuild always uses whatever is bound at that point.
		/// </summary>
		private static void UpdateChart(CartesianChart chart)
		{
			var sensorCollection = GetSensors(chart);
			chart.VisualElements.Clear();

			// A null sensor collection (the binding cleared) counts as empty and leaves no icons.
			if (sensorCollection != null && sensorCollection.Any())
			{
				chart.VisualElements.AddRange(sensorCollection.Select(sensor =>
				{
					FrameworkElement element = null;

					// KillSwitch and Safeguard devices get their own controls; every other device
					// falls back to a generic open/closed indicator.
					switch (sensor.Data.Device)
					{
						case Device.KillSwitch:
							element = new KillSwitch { IsTriggered = sensor.IsOpen, Width = 28, Height = 28 };
							element.SetBinding(KillSwitch.IsTriggeredProperty, new System.Windows.Data.Binding("IsOpen") { Source = sensor });
							break;
						case Device.Safeguard:
							element = new ConnectionBox
							{
								IsContact1Open = !sensor.Data.IsTriggerNearEdgeOfDetectionRange,
								IsContact2Open = !sensor.Data.HasWrongTrigger,
								Width = 28,
								Height = 34
							};
							// A contact shows open when its flag is false; the inverse converter
							// keeps the binding consistent with the initial values set above.
							element.SetBinding(ConnectionBox.IsContact1OpenProperty, new System.Windows.Data.Binding("Data.IsTriggerNearEdgeOfDetectionRange") { Source = sensor, Converter = new InverseBooleanConverter() });
							element.SetBinding(ConnectionBox.IsContact2OpenProperty, new System.Windows.Data.Binding("Data.HasWrongTrigger") { Source = sensor, Converter = new InverseBooleanConverter() });
							break;
						default:
							element = new OpenClosedIndicator { IsOpen = sensor.IsOpen };
							element.SetBinding(OpenClosedIndicator.IsOpenProperty, new System.Windows.Data.Binding("IsOpen") { Source = sensor });
							break;
					}

					// The icon sits at X = sensor ID, Y = 1 on axis index 2. The first sensor is
					// right-aligned, or centered if it is the only one, the last is left-aligned,
					// and the others are centered: three sensors give Right, Center, Left. First,
					// Last and Count enumerate the sequence again for each sensor.
					var visualElement = new VisualElement
					{
						X = sensor.ID,
						Y = 1,
						AxisY = 2,
						HorizontalAlignment = sensor == sensorCollection.First() ? (sensorCollection.Count() == 1 ? HorizontalAlignment.Center : HorizontalAlignment.Right) : (sensor == sensorCollection.Last() ? HorizontalAlignment.Left : HorizontalAlignment.Center),
						VerticalAlignment = VerticalAlignment.Bottom,
						UIElement = element
					};

					// The edge icons get a 4-pixel negative margin on their left or right side;
					// centered icons keep none.
					if (visualElement.HorizontalAlignment == HorizontalAlignment.Right)
					{
						visualElement.Margin = new Thickness(-4, 0, 0, 0);
					}
					else if (visualElement.HorizontalAlignment == HorizontalAlignment.Left)
					{
						visualElement.Margin = new Thickness(0, 0, -4, 0);
					}

					return visualElement;
				}));
			}
		}
	}
}

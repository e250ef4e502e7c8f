/*
 * Detects shakes from accelerometer readings and reports them through async callbacks. A
 * "register" call starts the sensor once and reports success or error. Each later reading is
 * compared with the previous one, and a detected shake runs the shake callback through the UI
 * dispatcher. "unregister" stops the sensor and detaches the reading handler and the completion
 * event.
 */
using System;
using Microsoft.Devices.Sensors;
using System.Windows;


namespace CyreZo.Commands
{
	public class ShakeCommand : PhoneGapCommand, IAsyncCommand
	{

		private readonly Accelerometer sensor = new Accelerometer();
		/// <summary>
		/// Minimum change per axis between consecutive readings; at least two axes must exceed it.
		/// </summary>
		private const double ShakeThreshold = 0.7;
		public event EventHandler<PhoneGapCommand> OnCommandCompleted;
		private string shakeHandlerCallback;
		private bool isRegistered = false;

		/// <summary>
		/// If the sensor is not in the Initialized state, it reports an error and does not
		/// subscribe. Otherwise it subscribes before starting, then reports success.
		/// </summary>
		private void start()
		{
			if (sensor.State != SensorState.Initialized)
			{
				System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
				{
					SendAsyncResponse(this.errorCallback);
				});

				return;
			}

			this.sensor.ReadingChanged += new EventHandler<AccelerometerReadingEventArgs>(sensor_ReadingChanged);
			this.sensor.Start();

			System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				SendAsyncResponse(this.successCallback);
			});
		}

		#region ShakeDectection

		private AccelerometerReadingEventArgs lastReading;
		private int shakeCount = 0;
		private bool shaking = false;

		/// <summary>
		/// True when at least two axes changed by more than threshold. With 0.7, deltas X 0.9, Y
		/// 0.8, Z 0.1 pass, but X 0.9, Y 0.3, Z 0.2 do not.
		/// </summary>
		private static bool CheckForShake(AccelerometerReadingEventArgs last, AccelerometerReadingEventArgs current, double threshold)
		{
			double dX = Math.Abs(last.X - current.X);
			double dY = Math.Abs(last.Y - current.Y);
			double dZ = Math.Abs(last.Z - current.Z);

			return ((dX > threshold) && (dY > threshold)) || ((dX > threshold) && (dZ > threshold)) || ((dY > threshold) && (dZ > threshold));
		}

		void sensor_ReadingChanged(object sender, AccelerometerReadingEventArgs e)
		{
			if (this.sensor.State == SensorState.Initialized)
			{
				AccelerometerReadingEventArgs reading = e;

				try
				{
					if (this.lastReading != null)
					{
						// Each strong change counts up, and the one after at least two earlier
						// ones fires: from 0, changes raise the count to 1, then 2, and the third
						// fires and resets it. shaking then blocks firing until a reading has at
						// most one axis beyond 0.2; medium changes leave the state alone.
						if ((!shaking) && (ShakeCommand.CheckForShake(this.lastReading, reading, ShakeThreshold)) && (shakeCount >= 2))
						{
							shaking = true;
							shakeCount = 0;
							System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
							{
								SendAsyncResponse(this.shakeHandlerCallback);
							});
						}
						else if (ShakeCommand.CheckForShake(this.lastReading, reading, ShakeThreshold))
						{
							shakeCount++;
						}
						else if (!ShakeCommand.CheckForShake(this.lastReading, reading, 0.2))
						{
							shakeCount = 0;
							shaking = false;
						}
					}

					// Stored on every pass so each comparison uses consecutive readings; the first
					// reading only seeds the comparison.
					this.lastReading = reading;
				}
				catch { }


			}
		}

		#endregion

		private void stop()
		{
			this.sensor.Stop();
			this.sensor.ReadingChanged -= new EventHandler<AccelerometerReadingEventArgs>(sensor_ReadingChanged);
			this.OnCommandCompleted = null;
		}

		/// <summary>
		/// Callback names are replaced only when exactly four args arrive, otherwise earlier ones
		/// are kept. A second register while registered does nothing and sends no response.
		/// </summary>
		public override void Execute(params string[] args)
		{
			HasCallback = true;
			if (args.Length == 4)
			{
				successCallback = args[1];
				errorCallback = args[2];
				shakeHandlerCallback = args[3];
			}

			CallbackArgs = new string[] { "" };
			CallbackName = errorCallback;

			switch (args[0])
			{
				case "register":
					{
						if (!isRegistered)
						{
							this.isRegistered = true;
							this.start();
						}
					}
					break;
				case "unregister":
					{
						this.stop();
						this.OnCommandCompleted = null;
						this.isRegistered = false;
					}
					break;
				default:
					break;
			}
		}

		#region IAsync Implementation

		public void SendAsyncResponse(string cbFuncName)
		{
			if (cbFuncName != null)
			{
				this.CallbackName = cbFuncName;
			}

			if (this.OnCommandCompleted != null)
				this.OnCommandCompleted(null, this);
		}

		#endregion
	}
}

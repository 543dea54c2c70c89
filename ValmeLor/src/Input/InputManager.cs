/*
 * Turns polled touch, gesture and gamepad state, and accelerometer readings, into events for
 * subscribers. Initialize builds the single shared instance, and a second call is refused until
 * Shutdown stops the accelerometer and clears it. The constructor enables three gestures and
 * starts the accelerometer, whose readings are raised again on the dispatcher thread. Update must
 * run every frame: it raises raw-touch and drag-step events for each touch, drains the gesture
 * queue for taps and drag completion, then compares four gamepads with their previous poll.
 */
using System;
using System.Windows;
using Microsoft.Devices;
using Microsoft.Devices.Sensors;
using ValmeLor.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace ValmeLor.Input
{
	public delegate void TouchScreenFreeDrag(object sender, DragEventArgs e);

	public delegate void TouchScreenTap(object sender, TapEventArgs e);

	public delegate void AccelerometerMovement(object sender, AccelerometerEventArgs e);

	public delegate void TouchScreen(object sender, RawTouchEventArgs e);

	public delegate void DragComplete(object sender, EventArgs e);

	public delegate void ButtonPress(object sender, ButtonPressArgs e);

	public delegate void ThumbStickMove(object sender, StickEventArgs e);

	public delegate void ShoulderPadMove(object sender, ShoulderPadEventArgs e);


	public class InputManager
	{
		/// <summary>
		/// Set by Initialize and cleared by Shutdown; null before the first Initialize.
		/// </summary>
		public static InputManager Manager;

		private static bool m_HasInitialized;
		private TouchCollection m_TouchState;
		/// <summary>
		/// Previous poll for each of the four pads. It starts as the default state with no buttons
		/// down, so a button already held on the first poll is reported as pressed.
		/// </summary>
		private readonly GamePadState[] m_PadStates = new GamePadState[4];
		public static int CURRENT_CONTROLLER = 0;
		private readonly Accelerometer m_Accelerometer;

		public event TouchScreenFreeDrag _FreeDragHandler;
		public event TouchScreenTap _TapHandler;
		public event AccelerometerMovement _AccelerometerHandler;
		public event TouchScreen _TouchHandler;
		public event DragComplete _DragCompleteHandler;
		public event ButtonPress _ButtonPressHandler;
		public event ThumbStickMove _ThumbStickMoveHandler;
		public event ShoulderPadMove _ShoulderMoveHandler;

		public static void Initialize()
		{
			if (!m_HasInitialized)
			{
				Manager = new InputManager();
				m_HasInitialized = true;
			}
			else
			{
				throw new Exception("Input Manager has already been initialized - shutdown the manager first ");
			}
		}

		public static void Shutdown()
		{
			// Must follow Initialize, since Manager is dereferenced without a null check.
			Manager.Destroy();
			Manager = null;
			m_HasInitialized = false;
		}
		
		/// <summary>
		/// Initialize the touch panel and accelerometer devices.
		/// </summary>
		public InputManager()
		{
			// Only these three gestures are queued for ReadGesture.
			TouchPanel.EnabledGestures = GestureType.Tap | GestureType.FreeDrag | GestureType.DragComplete;

			m_Accelerometer = new Accelerometer();
			
			m_Accelerometer.ReadingChanged += new EventHandler<AccelerometerReadingEventArgs>(m_Accelerometer_ReadingChanged);

			try
			{
				m_Accelerometer.Start();
			}
			catch (AccelerometerFailedException ex)
			{
				// A failed start is reported and construction continues, so the manager works
				// without accelerometer events.
				Monitor.HandleException(ex, "Error starting accelerometer");
			}
		}

		private void m_Accelerometer_ReadingChanged(object sender, AccelerometerReadingEventArgs e)
		{
			// The reading is handed to the dispatcher with BeginInvoke, so the accelerometer event
			// is raised there later, not on the sensor's calling thread.
			Deployment.Current.Dispatcher.BeginInvoke(() => AccelerometerPositionChanged(e));
		}

		private void Destroy()
		{
			if (m_Accelerometer != null)
			{
				m_Accelerometer.Stop();
				m_Accelerometer.ReadingChanged -= m_Accelerometer_ReadingChanged;
			}
		}

		/// <summary>
		/// Polls the touch panel and raises the touch and gesture events.
		/// </summary>
		public void Update()
		{
			m_TouchState = TouchPanel.GetState();

			// Loop through TouchState.
			foreach (TouchLocation touch in m_TouchState)
			{
				// Check for dragging.
				if (touch.State == TouchLocationState.Moved)
				{
					TouchLocation previousLocation;
					// A drag step is raised only when a previous location exists, and it carries
					// that position as its start.
					if (touch.TryGetPreviousLocation(out previousLocation))
					{
						var e = new DragEventArgs {startX = previousLocation.Position.X, startY = previousLocation.Position.Y, endX = touch.Position.X, endY = touch.Position.Y};
						OnFreeDrag(e);
					}
				}

				// Every touch, in any state, raises a raw event. Pressed is true only on the frame
				// the touch begins, so held and released touches report false.
				var touchArgs = new RawTouchEventArgs {X = touch.Position.X, Y = touch.Position.Y, Pressed = touch.State == TouchLocationState.Pressed};
				OnTouch(touchArgs);
			}

			// Check for discrete gestures.
			while (TouchPanel.IsGestureAvailable)
			{
				GestureSample gesture = TouchPanel.ReadGesture();

				switch (gesture.GestureType)
				{
					case GestureType.Tap:

						var e = new TapEventArgs {posX = gesture.Position.X, posY = gesture.Position.Y};
						OnTap(e);
						break;

					// FreeDrag gestures are read and dropped; drag steps come from the Moved
					// touches above instead.
					case GestureType.FreeDrag:
						break;
				 
					// Raised directly rather than through a virtual On method, so a subclass
					// cannot intercept it.
					case GestureType.DragComplete:
						//Drag finished
						if (_DragCompleteHandler != null) _DragCompleteHandler(this, new EventArgs());
						break;
				}
			}

			// Each pad raises its button changes, then its sticks and triggers while it is connected.
			// Pad one's Back is left out: ScreenManager hands it to the top screen's OnBackButtonPress.
			for (int pad = 0; pad < m_PadStates.Length; pad++)
			{
				// The cast maps pad indices 0 to 3 onto PlayerIndex One to Four.
				GamePadState state = GamePad.GetState((PlayerIndex)pad);
				GamePadState last = m_PadStates[pad];
				// Stored before comparing, so the next call compares against this poll.
				m_PadStates[pad] = state;
				// Each Buttons value whose down state differs from the previous poll raises one
				// event, with Pressed true on press and false on release.
				foreach (Buttons button in Enum.GetValues(typeof(Buttons)))
				{
					if (state.IsButtonDown(button) != last.IsButtonDown(button) && !(pad == 0 && button == Buttons.Back))
						OnButtonPress(new ButtonPressArgs {Controller = pad, Button = button, Pressed = state.IsButtonDown(button)});
				}
				// Button changes are still checked for a disconnected pad, so unplugging it while
				// a button is held reports a release. Stick and trigger events go only to
				// connected pads, on every call, even when nothing changed.
				if (!state.IsConnected) continue;
				OnThumbStickMove(new StickEventArgs {Controller = pad, LeftX = state.ThumbSticks.Left.X, LeftY = state.ThumbSticks.Left.Y,
				                                     RightX = state.ThumbSticks.Right.X, RightY = state.ThumbSticks.Right.Y});
				OnShoulderPadMove(new ShoulderPadEventArgs {Controller = pad, LeftPad = state.Triggers.Left, RightPad = state.Triggers.Right});
			}
		}

		public void VibrateControl(int index, float power)
		{
			// index is not used; power is taken as a vibration length in milliseconds, so 200
			// vibrates for 200 ms.
			VibrateController.Default.Start(TimeSpan.FromMilliseconds(power));
		}

		void AccelerometerPositionChanged(AccelerometerReadingEventArgs e)
		{
			// The reading's double components are narrowed to float.
			var args = new AccelerometerEventArgs {X = (float) e.X, Y = (float) e.Y, Z = (float) e.Z};
			OnAccelerometerChanged(args);
		}

		/// <summary>
		/// Overridable raise points: each invokes its event only when a handler is subscribed.
		/// </summary>
		protected virtual void OnAccelerometerChanged(AccelerometerEventArgs e)
		{
			if (_AccelerometerHandler != null)
			{
				_AccelerometerHandler(this, e);
			}
		}

		protected virtual void OnButtonPress(ButtonPressArgs e)
		{
			if (_ButtonPressHandler != null)
			{
				_ButtonPressHandler(this, e);
			}
		}

		protected virtual void OnThumbStickMove(StickEventArgs e)
		{
			if (_ThumbStickMoveHandler != null)
			{
				_ThumbStickMoveHandler(this, e);
			}
		}

		protected virtual void OnShoulderPadMove(ShoulderPadEventArgs e)
		{
			if (_ShoulderMoveHandler != null)
			{
				_ShoulderMoveHandler(this, e);
			}
		}

		protected virtual void OnFreeDrag(DragEventArgs e)
		{
			if (_FreeDragHandler != null)
			{
				_FreeDragHandler(this, e);
			}
	}

		protected virtual void OnTap(TapEventArgs e)
		{
			if (_TapHandler != null)
			{
				_TapHandler(this, e);
			}
		}

		protected virtual void OnTouch(RawTouchEventArgs e)
		{
			if (_TouchHandler != null)
			{
				_TouchHandler(this, e);
			}
		}
	}
}

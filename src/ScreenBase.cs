/*
 * Serves as the base panel for every screen. It starts hidden and runs a one-time load (On_Init
 * plus recursive mouse hookup) on first show. On each show it reloads attached external components
 * and starts polling timers, and it stops them again on hide. Embedded OCBrowser and OCCycleEdit
 * controls report focus, page and action events here; the screen tracks which one is active and
 * the focused component name, and routes key-in, hint, keyboard and location queries to it.
 * Outgoing requests (switch, back, hint, fenu, help, alarms, input line) leave only through
 * events, each raised only when something is subscribed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;

using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
	public class ScreenBase : Panel
	{
		/// <summary>
		/// Multiplies the squared MMIConfig.MoveSensitivity to give the drag threshold in
		/// m_nSensitivity; with a sensitivity of 2 the threshold is 4 * 50 = 200.
		/// </summary>
		const int SENSI_Factor = 50;
        #region DataDefine region

		#region Delegate definition.

        #region DoSetFenuButton
        /// <summary>
        /// Raised by both SetFenuButton overloads; the third argument is either null or a boxed
        /// Color.
        /// </summary>
        internal delegate void DoSetFenuButtonEventHandler( string szButtonName , EBtn setStatus , object setValue );
        /// <summary>
        ///  [Event] - Do Set Fenu Button 
        /// </summary>
        internal event DoSetFenuButtonEventHandler DoSetFenuButton;
        #endregion

		#region DoActionHandler
        /// <summary>
        /// Signature for the handlers kept in UniqueActions and ActiveActions, keyed by action
        /// name.
        /// </summary>
        protected internal delegate void DoActionHandler ( object sender , Calleno.OpenCNC.Forms.ActionEventArgs e );
		#endregion

		#region DoPutHint
		internal delegate void DoPutHintEventHandler ( object sender, HintEventArgs e );		
		internal event DoPutHintEventHandler DoPutHint;
		#endregion

        #region DoChangeFenuEventHandler
        internal delegate void DoChangeFenuEventHandler ( string szFenu );
        internal event DoChangeFenuEventHandler DoChangeFenu;
        #endregion

		#region DoShowHelp
		internal delegate void DoShowHelpEventHandler ( Object sender, CncHelpEventArgs e );
		internal event DoShowHelpEventHandler DoShowHelp;
		#endregion 
        
		#region DoExitScreenEventHandler
        /// <summary>
        /// Members marked Obsolete with error set to true turn any remaining use into a compile
        /// error; the messages name the members to use instead.
        /// </summary>
        [Obsolete("DoExitScreenEventHandler 廢棄, 請改用 DoBackPreScreenHandler", true)]
		internal delegate void DoExitScreenEventHandler(object sender, System.EventArgs e);
        [Obsolete("DoExitScreen 廢棄, 請改用 DoBackPreScreen 及 RaiseChangeFenu",true)]
		internal event DoExitScreenEventHandler DoExitScreen;
        [Obsolete("DoExitScreenWithoutFenu 廢棄, 請改用 DoBackPreScreen", true)]
		internal event DoExitScreenEventHandler DoExitScreenWithoutFenu;
		#endregion

		#region DoBrowserAction
		internal delegate void DoBrowserActionEventHandler( object sender, Calleno.OpenCNC.Forms.ActionEventArgs e );
		internal event DoBrowserActionEventHandler DoBrowserAction;
		#endregion 

		#region DoReadInput
		/// <summary>
		/// With several subscribers, invoking a delegate that returns a value yields only the last
		/// subscriber's result.
		/// </summary>
		internal delegate string DoReadInputHandler();
		internal event DoReadInputHandler DoReadInput;
		#endregion

		#region DoSwitchScreen
		/// <summary>
		/// RaiseSwitchScreen passes true for a normal screen and false for a popup.
		/// </summary>
		internal delegate void DoSwitchScreenHandler( object sender , bool isPreScreenRefresh );
		internal event DoSwitchScreenHandler DoSwitchScreen;
		#endregion 

		#region DoBackPreScreen
		internal delegate void DoBackPreScreenHandler( object sender , EventArgs e );
		internal event DoBackPreScreenHandler DoBackPreScreen;
		#endregion

        #region DoSendValueToInputLine
        internal delegate void DoSendValueToInputLine(string KeyBoardValue);
        internal event DoSendValueToInputLine SendValueToInputLine;
        #endregion

		#region StopScreenSave
		/// <summary>
		/// A plain delegate field rather than an event, so any code with access can assign it or
		/// invoke it directly.
		/// </summary>
		internal Calleno.MMICommon.GlobalObject.ScreenSaver.StopHandler StopScreenSave;

		#endregion

        #region DoStopActionEventHandler
        [Obsolete("DoStopActionEventHandler() 廢棄.", true )]
        public delegate void DoStopActionEventHandler( object sender , Calleno.OpenCNC.Forms.ActionEventArgs e ) ;
		#endregion

		#region TriggerAlarmEvent.
		internal delegate void TriggerAlarmEvent( object sender, EventArgs e );
		#endregion

        #region SendAlarmEvent
        internal event TriggerAlarmEvent SendAlarmEvent;
        #endregion
		
        #region MMIAlarmMessage.
		internal delegate void MMIAlarmMessage( object sender , Calleno.OpenCNC.TAlarmInfo[] Params );
		#endregion

        #region SendAlarmMsg
        internal event MMIAlarmMessage SendAlarmMsg;
        #endregion
        
		#endregion
		#endregion

		/// <summary>
		/// UserTime, PopupAlarm and MPG share the value 2, so comparing Priority values cannot tell
		/// them apart; Default (0) and KeyBorad (1) rank below them.
		/// </summary>
		internal enum ScreenPriority { 
			Default = 0, 
			KeyBorad = 1, 
			UserTime = 2, 
			PopupAlarm = 2,
			MPG = 2,
		}

		internal ScreenPriority Priority = ScreenPriority.Default;

		protected string m_szInputLineValue;
		/// <summary>
		/// Set by LoadScreen once On_Init and the mouse hookup have run; it turns later LoadScreen
		/// calls into no-ops and gates On_Hide in setScreenHide.
		/// </summary>
		private bool isLoaded;

		[Obsolete("ScreenBase.ActivePanel 廢棄, 請自行處理 sub-screen.", true)]
		public ScreenBase ActivePanel;

		/// <summary>
		/// Looked up by PreLoad through MMIConfig.isScreenPreLoad, so a subclass has to set it
		/// before Initialize runs for preloading to apply.
		/// </summary>
		protected internal string ScreenName = "";

		// Browser List
		private List<Calleno.OpenCNC.Forms.OCBrowser> m_BrowserList = new List<Calleno.OpenCNC.Forms.OCBrowser>();
		/// <summary>
		/// Together with the browser list, this holds every control registered by
		/// AddBrowserControlIntoScreen; focus events are matched against these lists by PageName.
		/// </summary>
		private List<Calleno.OpenCNC.Forms.OCCycleEdit> m_CycleEditList = new List<Calleno.OpenCNC.Forms.OCCycleEdit>();
        internal enum BrowserType { None , OCBrowser , Cycleedit };

        // active browser
		public class BrowserAndCycleEdit
		{
            /// <summary>
            /// Selects which of Browser or Cycleedit the wrapper forwards to; with None,
            /// ComponentProperty returns "" and neither reference is read.
            /// </summary>
            internal BrowserType Type;
			public Calleno.OpenCNC.Forms.OCBrowser Browser;
			public Calleno.OpenCNC.Forms.OCCycleEdit Cycleedit;

			/// <summary>
			/// Reads a property string such as "&lt;component&gt;.left" from whichever control Type
			/// selects; the other reference is never read, whatever it holds.
			/// </summary>
			public string ComponentProperty ( string szPropertyName )
			{
				string ret = "";
				switch ( Type ) {
					case BrowserType.OCBrowser:
						ret = Browser.ComponentProperty[ szPropertyName ];
						break;
					case BrowserType.Cycleedit:
						ret = Cycleedit.ComponentProperty[ szPropertyName ];
						break;
				}
				return ret;
			}
		}
		/// <summary>
		/// Updated by the focus, page-load and page-change handlers; Type stays None until one of
		/// them fires.
		/// </summary>
		public BrowserAndCycleEdit ActiveBrowserOrCycleEdit = new BrowserAndCycleEdit();

		/// <summary>
		/// Carries alarm records into On_MMIAlarm, which passes the array to SendAlarmMsg and the
		/// args object itself to SendAlarmEvent.
		/// </summary>
		protected class MMIAlarmEventArgs : EventArgs
		{
			public Calleno.OpenCNC.TAlarmInfo[] AlarmMsgs;
			public MMIAlarmEventArgs ( Calleno.OpenCNC.TAlarmInfo[] EventParams )
			{
				AlarmMsgs = EventParams;
			}
		}

		internal class CncHelpEventArgs : EventArgs
		{
			public string HelpFile;
			public string HelpSection;

			public CncHelpEventArgs( string szHelpFile , string szHelpSection )
			{
				HelpFile = szHelpFile;
				HelpSection = szHelpSection;
			}
		}
        
        #region class HintEventArgs
        protected internal class HintEventArgs : EventArgs
		{
			public string Hint;

			public HintEventArgs ( string szHint ) : base()
			{
				Hint = szHint;
			}
		}
		#endregion

        #region FenuEventArgs
        [Obsolete("class FenuEventArgs 廢棄.",true)]
        private class FenuEventArgs : EventArgs
        {
        }
        #endregion

        /// <summary>
        /// Each screen starts hidden and non-popup. The three timers get their handlers here but
        /// stay disabled until UpdateTimerAndObjs or TimerUpdate enables them. Their intervals are
        /// 1000, 300 and 100 ms, and as Windows Forms timers they tick on the UI thread.
        /// </summary>
        public ScreenBase()
		{
			m_bIsPopup = false;
			Visible = false;

			m_tmr_UpdateOCSimuAndOCText.Tick += new EventHandler( m_tmr_UpdateOCSimuAndOCText_Tick );
			m_tmr_UpdateOCSimuAndOCText.Interval = 1000;
			m_tmr_UpdateOCSimuAndOCText.Enabled = false;

			m_tmr_UpdateOCTextLineNo.Tick += new EventHandler( m_tmr_UpdateOCTextLineNo_Tick );
			m_tmr_UpdateOCTextLineNo.Interval = 300;
			m_tmr_UpdateOCTextLineNo.Enabled = false;

            m_tmr_CheckTextFileErr.Tick += new EventHandler(m_tmr_CheckTextFileErr_Tick);
            m_tmr_CheckTextFileErr.Interval = 100;
            m_tmr_CheckTextFileErr.Enabled = false;
		}

		#region public override

		/// <summary>
		/// Preloading runs LoadScreen early only when MMIConfig lists ScreenName; otherwise the
		/// load waits for the first setScreenShow.
		/// </summary>
		internal virtual void Initialize()
		{
			PreLoad();
		}

        /// <summary>
        /// Forwards to the active control; with Type None nothing happens.
        /// </summary>
        internal virtual void ProcessKeyInFinish()
        {
            if (ActiveBrowserOrCycleEdit.Type == BrowserType.Cycleedit)
                ActiveBrowserOrCycleEdit.Cycleedit.ProcessKeyInFinish();
            else if (ActiveBrowserOrCycleEdit.Type == BrowserType.OCBrowser)
                ActiveBrowserOrCycleEdit.Browser.ProcessKeyInFinish();
        }
		#endregion 

		protected string m_szFocusComponent = "";
		protected string m_szHelpFile = "";
		protected string m_szHelpSection = "";

		/// <summary>
		/// Sends the help file and section set by the subclass, with a null sender.
		/// </summary>
		internal void ShowHelp()
		{
			if ( DoShowHelp != null ) {
				DoShowHelp( null , new CncHelpEventArgs( m_szHelpFile, m_szHelpSection )  );
			}
		}

		// Current focus location and size
		internal void GetFocusComponentLocationAndSize( ref Point location , ref Size size )
		{
			// easy to caulate relative point
			location.X = this.Location.X + Convert.ToInt32( ActiveBrowserOrCycleEdit.ComponentProperty( m_szFocusComponent + ".left" ) );
			// The screen Location is added to the component's left and top, so the result is in
			// the parent's coordinates; a screen at (10, 40) with a component at left 100, top 30
			// gives (110, 70). Convert.ToInt32 throws on the empty string returned when no browser
			// or cycle edit is active, so callers need one to be active.
			location.Y = this.Location.Y + Convert.ToInt32( ActiveBrowserOrCycleEdit.ComponentProperty( m_szFocusComponent + ".top" ) );
			size.Width = Convert.ToInt32( ActiveBrowserOrCycleEdit.ComponentProperty( m_szFocusComponent + ".Width" ) );
			size.Height = Convert.ToInt32( ActiveBrowserOrCycleEdit.ComponentProperty( m_szFocusComponent + ".Height" ) );
		}

		internal string GetKeyBoardXML()
		{
			// Returns the focused component's CustomKeyBoard property, or "" when nothing is
			// active.
			return ActiveBrowserOrCycleEdit.ComponentProperty( m_szFocusComponent + ".CustomKeyBoard" );
		}

		/// <summary>
		/// With Type None it falls through to Browser's HintLine, so the result then depends on
		/// whatever Browser last held.
		/// </summary>
		internal string GetInputRangeHint()
		{
			if ( ActiveBrowserOrCycleEdit.Type == BrowserType.OCBrowser )
				return ActiveBrowserOrCycleEdit.Browser.HintLine;
			if ( ActiveBrowserOrCycleEdit.Type == BrowserType.Cycleedit )
				return ActiveBrowserOrCycleEdit.Cycleedit.HintLine;
			return ActiveBrowserOrCycleEdit.Browser.HintLine;
		}

		internal bool Loaded
		{
			get {
				return isLoaded;
			}
		}

		protected virtual void RegisterPollingDevice()
		{
		}

		protected virtual void UnRegisterPollingDevice()
		{
		}

		/// <summary>
		/// Normally set through SetPopupbase, which also builds the popup frame; assigning only
		/// this property changes resize, paint, client-rect and switch behaviour without creating a
		/// title or close button.
		/// </summary>
		internal bool IsPopup 
		{
			get {
				return m_bIsPopup;
			}
			set {
				m_bIsPopup = value;
			}
		}

		/// <summary>
		/// Runs at most once per instance. On_Init comes first so the subclass controls exist, and
		/// then move, down and up handlers are attached recursively to every control present at
		/// that moment. Controls added later, such as attached custom components, do not get these
		/// handlers.
		/// </summary>
		internal void LoadScreen()
		{
			if ( isLoaded ) return;

			On_Init();
			
			AddControlsMouseMoveEvent( this.Controls );
			AddControlsMouseClickEvent( this.Controls );


			isLoaded = true;
		}

		/// <summary>
		/// Hides the panel, runs On_Hide only if the screen was ever loaded, stops both polling
		/// timers, clears the hint line with an empty hint and ends any drag in progress.
		/// </summary>
		protected internal void setScreenHide()
		{
			this.Visible = false;
			if ( isLoaded ) {
				On_Hide( null , null );
			}

			TimerUpdate(false);
			RaisePutHint( null , new HintEventArgs( "" ) );
			m_bMoving = false;
		}

		/// <summary>
		/// The order matters: the first show triggers LoadScreen, and thus On_Init, before On_Show.
		/// Reloading and timer start follow On_Show, and focus is set last.
		/// </summary>
		protected internal void setScreenShow()
		{
			Visible = true;
			BringToFront();

			LoadScreen();
			On_Show();

			UpdateTimerAndObjs();
			SetChildFocus();
		}

		protected internal virtual void On_KeyDown( object sender , KeyEventArgs e )
		{
		}

		/// <summary>
		/// By default this focuses the panel itself; subclasses can override it to focus a child.
		/// </summary>
		protected internal virtual void SetChildFocus()
		{
			Focus();
		}

		protected internal virtual void ProcessAction( object sender , Calleno.OpenCNC.Forms.ActionEventArgs e )
		{
		}

        [Obsolete("setScreenShow( screen ) 廢棄, 請改用 RaiseSwitchScreen()" , true )]
        public void setScreenShow( ScreenBase screen ) {}

		/// <summary>
		/// Asks the host to show this screen; the flag passed is the negation of IsPopup.
		/// </summary>
		protected internal void RaiseSwitchScreen()
		{
			if ( DoSwitchScreen != null ) {
				DoSwitchScreen( this , m_bIsPopup ? false : true );
			}
		}

        [Obsolete( "ScreenBase.DoHide() 廢棄, 請改用 RaiseSwitchScreen" , true )]
		public virtual void DoShow( ScreenBase screen )
		{
		}

        [Obsolete( "setScreenFront( screen ) 廢棄, 請自行處理或改用 RaiseSwitchScreen()" , true )]
        public void setScreenFront( ScreenBase screen ) { }
        [Obsolete( "setScreenHide( screen ) 廢棄, 請改用 RaiseBackPreScreen()" , true )]
        public void setScreenHide( ScreenBase screen ) { }
		[Obsolete( "ScreenBase.DoHide() 廢棄, 請改用 RaiseBackPreScreen()" , true )]
        public virtual void DoHide( ScreenBase screen ) { }

		/// <summary>
		/// Sends a null EventArgs; a popup's close button also ends up here through
		/// Btn_Close_Click.
		/// </summary>
		protected void RaiseBackPreScreen()
		{
			if ( DoBackPreScreen != null ) {
				DoBackPreScreen( this , null );
			}
		}

        [Obsolete( "RaiseChangeFenuButton() 廢棄, 請改用 Sys.Fenubar.Button[]" , true )]
        private void RaiseChangeFenuButton( object sender , FenuEventArgs e ) 
        {
        }

		/// <summary>
		/// The first handler registered under a name wins; later calls with the same name are
		/// ignored rather than replacing it or throwing.
		/// </summary>
		protected internal void AddAction( string szAction , DoActionHandler handler )
		{
			if ( !m_UniqueActions.ContainsKey( szAction ) ) {
				m_UniqueActions.Add( szAction , handler );
			}
		}

		Dictionary< string , DoActionHandler > m_UniqueActions = new Dictionary<string, DoActionHandler>();
		internal Dictionary<string, DoActionHandler> UniqueActions
		{
			get {
				return m_UniqueActions;
			}
		}

		/// <summary>
		/// Filled by AddActiveAction with the same keep-the-first rule. Both dictionaries are
		/// exposed as live objects through their properties, so outside code can change them.
		/// </summary>
		Dictionary< string , DoActionHandler > m_ActiveActions = new Dictionary<string, DoActionHandler>();
		internal Dictionary<string, DoActionHandler> ActiveActions
		{
			get {
				return m_ActiveActions;
			}
		}

		protected internal void AddActiveAction( string szAction , DoActionHandler handler )
		{
			if ( !m_ActiveActions.ContainsKey( szAction ) ) {
				m_ActiveActions.Add( szAction , handler );
			}
		}

		protected virtual void On_Init()
		{
		}

		protected virtual void On_Show() { }

		/// <summary>
		/// For popups the close button is pinned to the right edge at y 2 and the title is
		/// stretched to the full width. Both are null-checked because they exist only when
		/// SetPopupbase built them.
		/// </summary>
		protected override void OnResize( EventArgs e )
		{
			if ( IsPopup ) {
				if ( m_Btn_Close != null ) {
					m_Btn_Close.Location = new Point( this.Width - m_Btn_Close.Width , 2 );
				}
				if ( m_Lab_Title != null ) {
					m_Lab_Title.Size = new Size( this.Width , m_Lab_Title.Height );
				}
			}
			base.OnResize( e );
		}

		/// <summary>
		/// Popups get a one-pixel black frame; drawing to Width - 2 and Height - 2 keeps its right
		/// and bottom edges inside the client area.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e )
		{
			if ( IsPopup ) {
				e.Graphics.DrawRectangle( m_SelPen , 0 , 0 , this.Width - 2 , this.Height - 2 );
			}
			base.OnPaint( e );
		}
        
		protected void On_MMIAlarm( object sender , MMIAlarmEventArgs e )
		{
			if ( SendAlarmMsg != null )
				SendAlarmMsg( this, e.AlarmMsgs );
			if ( SendAlarmEvent != null )
				SendAlarmEvent( this, e);
		}

		protected virtual void On_Hide( object sender , Calleno.OpenCNC.Forms.ActionEventArgs e ) 
        { 
        }
        [Obsolete("RaiseStopAction() 廢棄." ,true )]
        public void RaiseStopAction( object sender , Calleno.OpenCNC.Forms.ActionEventArgs e ) 
        { 
        }
        
		/// <summary>
		/// Takes effect only after the popup title label exists; TabStop is set so the label can
		/// take focus.
		/// </summary>
		internal void PutTitleString( string szTitle )
		{
			if ( m_Lab_Title != null ) {
				m_Lab_Title.Text = szTitle;
				m_Lab_Title.TabStop = true;
			}
		}

		/// <summary>
		/// Passes null as the value, while the other overload passes the colour boxed as object.
		/// </summary>
		protected void SetFenuButton( string szButtonName , EBtn setStatus )
		{
			if ( DoSetFenuButton != null )
				DoSetFenuButton( szButtonName , setStatus,null );
		}

		protected void SetFenuButton( string szButtonName , EBtn setStatus , Color setColor )
		{
			if ( DoSetFenuButton != null )
				DoSetFenuButton( szButtonName , setStatus, setColor );
		}

		/// <summary>
		/// Setting it updates an existing close button at once; before the popup frame is built it
		/// only sets the flag that InitScrPopupBase reads.
		/// </summary>
		protected bool CloseButtonVisible
		{
			get {
				return m_bShowCloseButton;
			}
			set {
				m_bShowCloseButton = value;
				ChangeCloseBtnVisible();
			}
		}

		protected Color TitleForeColor
		{
			set {
				if(m_Lab_Title != null)
				{
					this.m_Lab_Title.ForeColor = value;
				}
			}
		}

		protected Color TitleBackColor
		{
			set {
				if(m_Lab_Title != null)
				{
					this.m_Lab_Title.BackColor = value;
				}
			}
		}

		/// <summary>
		/// Hooks focus, action, custom-component attach, detach and visibility, and page-load
		/// events before listing the browser and adding it to Controls. Null is ignored.
		/// Registering the same browser twice subscribes each handler twice.
		/// </summary>
		protected void AddBrowserControlIntoScreen ( Calleno.OpenCNC.Forms.OCBrowser Browser )
		{
			if ( Browser == null ) return;
			Browser.OnFocusChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler ( Browser_OnFocusChanged );
			Browser.DoAction += new Calleno.OpenCNC.Forms.OCBrowser.DoActionEventHandler( RaiseBrowserAction );
            
			Browser.OnCustomComponentAttached += new Calleno.OpenCNC.Forms.OCBrowser.ReceiveCustomEventHandler(CustomComponent_OnAttached);
			Browser.OnCustomComponentDetached += new Calleno.OpenCNC.Forms.OCBrowser.PageOnDetachEventHandler(CustomComponent_OnDetached);
			Browser.OnCustomComponentVisibleChanged += new Calleno.OpenCNC.Forms.OCBrowser.VisibleChangedEventHandler(CustomComponent_OnVisibleChanged);

			Browser.OnPageLoad += new Calleno.OpenCNC.Forms.OCBrowser.PageLoadEventHandler(Browser_OnPageLoad);
			m_BrowserList.Add(Browser);
			Controls.Add((Control)Browser);
		}

		/// <summary>
		/// Works like the browser overload, but a cycle edit reports only focus, actions and page
		/// changes.
		/// </summary>
		protected void AddBrowserControlIntoScreen(Calleno.OpenCNC.Forms.OCCycleEdit CycleEdit)
		{
			if ( CycleEdit == null ) return;
			CycleEdit.OnFocusChanged += new Calleno.OpenCNC.Forms.OCCycleEdit.BrowserEventHandler ( CycleEdit_OnFocusChanged );
			CycleEdit.DoAction += new Calleno.OpenCNC.Forms.OCCycleEdit.DoActionEventHandler( RaiseBrowserAction );
			CycleEdit.OnPageChanged += new Calleno.OpenCNC.Forms.OCCycleEdit.PageEventHandler(CycleEdit_OnPageChanged);
			m_CycleEditList.Add(CycleEdit);
			Controls.Add((Control)CycleEdit);
		}

		/// <summary>
		/// Matches the sender by PageName. The old fake focus is hidden before Type, Cycleedit and
		/// m_szFocusComponent change, because SetFakeFocus reads those fields; it is then shown on
		/// the new component. If several cycle edits share a PageName, each match runs in turn and
		/// the last one stays active.
		/// </summary>
		private void CycleEdit_OnFocusChanged( object sender , Calleno.OpenCNC.Forms.OCCycleEdit.BrowserEventArgs e )
		{
			for ( int i = 0; i < m_CycleEditList.Count; i++ ) {
				if ( m_CycleEditList[ i ].PageName == e.PageName ) {
					SetFakeFocus( FakeFocus.HideFakeFocus );
					ActiveBrowserOrCycleEdit.Type = BrowserType.Cycleedit;
					ActiveBrowserOrCycleEdit.Cycleedit = m_CycleEditList[ i ];
					m_szFocusComponent = e.ComponentName;
					SetFakeFocus( FakeFocus.ShowFakeFocus );
				}
			}
		}

		/// <summary>
		/// Follows the same hide, switch, show sequence for browsers.
		/// </summary>
		private void Browser_OnFocusChanged( object sender , Calleno.OpenCNC.Forms.OCBrowser.BrowserEventArgs e )
		{
			for ( int i = 0; i < m_BrowserList.Count; i++ ) {
				if ( m_BrowserList[ i ].PageName == e.PageName ) {
					SetFakeFocus( FakeFocus.HideFakeFocus );
					ActiveBrowserOrCycleEdit.Type = BrowserType.OCBrowser;
					ActiveBrowserOrCycleEdit.Browser = m_BrowserList[ i ];
					m_szFocusComponent = e.ComponentName;
					SetFakeFocus( FakeFocus.ShowFakeFocus );
				}
			}
		}

		/// <summary>
		/// Recurses into nested containers so that a drag starting on any child reaches
		/// ChildControl_MouseMove, which also feeds the screen saver.
		/// </summary>
		private void AddControlsMouseMoveEvent( Control.ControlCollection controls )
		{
			foreach ( Control ctrl in controls ) {
				ctrl.MouseMove += new MouseEventHandler( ChildControl_MouseMove );
				if ( ctrl.Controls.Count > 0 )
					AddControlsMouseMoveEvent( ctrl.Controls );
			}
			this.MouseMove += new MouseEventHandler( ChildControl_MouseMove );
		}

		/// <summary>
		/// Down and up on any child start and end a drag; coordinates arrive relative to the
		/// control that raised the event.
		/// </summary>
		private void AddControlsMouseClickEvent( Control.ControlCollection controls )
		{
			foreach ( Control ctrl in controls ) {
				ctrl.MouseDown += new MouseEventHandler( ChildControl_MouseDown );
				ctrl.MouseUp += new MouseEventHandler( ChildControl_MouseUp );
				if ( ctrl.Controls.Count > 0 )
					AddControlsMouseClickEvent( ctrl.Controls );
			}
			this.MouseDown += new MouseEventHandler( ChildControl_MouseDown );
			this.MouseUp += new MouseEventHandler( ChildControl_MouseUp );
		}

		/// <summary>
		/// m_objs holds every attached custom control; the three info lists keep the per-kind data
		/// read by the timers and reload methods.
		/// </summary>
		List<Control> m_objs = new List<Control>();
		List<LtView.Info> m_ltviewsInfo = new List<LtView.Info>();
		List<TextWnd.Info> m_textsInfo = new List<TextWnd.Info>();
		List<SimuView.Info> m_simusInfo = new List<SimuView.Info>();
		Timer m_tmr_UpdateOCSimuAndOCText = new Timer();
		Timer m_tmr_UpdateOCTextLineNo = new Timer();

        Timer m_tmr_CheckTextFileErr = new Timer();
        bool m_bHasErr_TextFile = false;
        string m_szHintFileErr = "";

		/// <summary>
		/// Enabling starts each timer only if it has something to poll: the simulation/text timer
		/// needs any attached object, and the line-number timer needs a text window.
		/// </summary>
		private void TimerUpdate( bool bEnabled )
		{
			if ( bEnabled ) {
				m_tmr_UpdateOCSimuAndOCText.Enabled = ( m_objs.Count > 0 );
				m_tmr_UpdateOCTextLineNo.Enabled = ( m_textsInfo.Count > 0 );
			} else {
				m_tmr_UpdateOCSimuAndOCText.Enabled = false;
				m_tmr_UpdateOCTextLineNo.Enabled = false;
			}
		}

		/// <summary>
		/// Each call re-adds every tracked object and brings it in front of the other child
		/// controls, such as the browsers.
		/// </summary>
		private void AddExtComponentsToControls()
		{
			for ( int i = 0; i < m_objs.Count; i++ ) {
				Controls.Add( m_objs[ i ] );
				m_objs[ i ].BringToFront();
			}
		}

		/// <summary>
		/// The attach handler casts the first Int32 of the block to this type; other values match
		/// no case.
		/// </summary>
		enum CustomComponentType { 
			FileList = 1, 
			OCText = 2, 
			OCSimu = 3
		}

		/// <summary>
		/// The first Int32 at Param holds the component type. Each helper reads the full block and
		/// then returns its whole list of infos; objects already in m_objs are skipped.
		/// </summary>
		private void CustomComponent_OnAttached( IntPtr Param )
		{
            //*Param是控制項類型的enum;
			int comType = System.Runtime.InteropServices.Marshal.ReadInt32(Param);

			// A value outside the enum reads nothing new, but the existing objects are still
			// re-added below. File lists get OnFileSelected only when their control is first added
			// to m_objs, which keeps the handler from being subscribed twice.
			switch ( (CustomComponentType)comType ) {
				case CustomComponentType.FileList:
					LtView.ReceiveInfoFromOCUSER(Param);
                    LtView.GetInfos(m_ltviewsInfo);
                    for (int i = 0; i < m_ltviewsInfo.Count; i++)
                    {
						if (m_objs.Contains(m_ltviewsInfo[i].obj)) continue;
						m_objs.Add(m_ltviewsInfo[i].obj);
						( (Calleno.MMICommon.OBControl.OBFileList)m_ltviewsInfo[i].obj ).OnFileSelected +=
                            new Calleno.MMICommon.OBControl.OBFileList.OnFileSelectedEventHandler(OBFileList_OnFileSelected);
                    }
					break;
				case CustomComponentType.OCText:
					TextWnd.ReceiveInfoFromOCUSER(Param);
					TextWnd.GetInfos(m_textsInfo);
					for (int i = 0; i < m_textsInfo.Count; i++)
						if (!m_objs.Contains(m_textsInfo[i].obj))
							m_objs.Add(m_textsInfo[i].obj);
					break;
				case CustomComponentType.OCSimu:
					SimuView.ReceiveInfoFromOCUSER(Param);
					SimuView.GetInfos(m_simusInfo);
					for ( int i = 0; i < m_simusInfo.Count; i++ )
						if ( !m_objs.Contains( m_simusInfo[ i ].obj ) )
							m_objs.Add( m_simusInfo[ i ].obj );
					break;
			}
			AddExtComponentsToControls();
		}

		/// <summary>
		/// Looks the component up by name in ExtCompManager and ignores names it does not know.
		/// </summary>
		private void CustomComponent_OnVisibleChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.VisibleChangedEventArgs e)
		{
			ComApi.ComInfo compInfo = ExtCompManager.FindCompInfo(e.szComponentName);
			if ( compInfo == null ) return;
			compInfo.obj.Visible = e.bVisible;
		}

		/// <summary>
		/// Removes the control from m_objs, then from whichever info list holds the name: a
		/// simulation frees its slot index, while text and file-list controls leave Controls and
		/// are disposed. Each loop breaks right after Remove, so the foreach enumerator is not
		/// advanced over the changed list. Finally the name is removed from
		/// ExtCompManager.extComps.
		/// </summary>
		private void CustomComponent_OnDetached(string szName)
		{
			ComApi.ComInfo compInfo = ExtCompManager.FindCompInfo(szName);
			m_objs.Remove(compInfo.obj);
			foreach (SimuView.Info info in m_simusInfo)
				if (info.name == szName)
				{
					SimuView.ReleaseSimuObject(info.nSimuSlotIndex);
					m_simusInfo.Remove(info);
					break;
				}
			foreach (TextWnd.Info info in m_textsInfo)
				if (info.name == szName)
				{
					m_textsInfo.Remove(info);
					Controls.Remove(compInfo.obj);
					info.obj.Dispose();
					break;
				}
					
			foreach (LtView.Info info in m_ltviewsInfo)
				if (info.name == szName)
				{
					m_ltviewsInfo.Remove(info);
					Controls.Remove(compInfo.obj);
					info.obj.Dispose();
					break;
				}
			ExtCompManager.extComps.Remove(szName);
		}

		/// <summary>
		/// Only focused file lists act. The selected name is written to that list's selection
		/// storage, and its configured actions are raised as a browser action from this screen.
		/// </summary>
		private void OBFileList_OnFileSelected(object sender, Calleno.MMICommon.OBControl.OBFileList.SelectEventArgs e)
		{
            OBFileList obFileList = new OBFileList();
            for (int i = 0; i < m_ltviewsInfo.Count; i++)
            {
                obFileList = (OBFileList)(m_ltviewsInfo[i].obj);
                if (!obFileList.Focused) continue;

                string fileName = obFileList.GetFileName(obFileList.FileIndex);
                ComApi.PutStringToStorage( m_ltviewsInfo[ i ].selStorage , fileName );
                RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs(m_ltviewsInfo[i].szSelActions));
            }
		}

		/// <summary>
		/// Focuses ExtCompManager.focusedExtObj if it is one of this screen's attached objects;
		/// otherwise it returns false and changes nothing.
		/// </summary>
		protected bool SetFocusToExtComp()
		{
			int nIndex = m_objs.IndexOf( ExtCompManager.focusedExtObj , 0 );
			if ( nIndex < 0 ) return false;
			m_objs[ nIndex ].Focus();

			return true;
		}

		/// <summary>
		/// Builds the close button and title when called with true, so SetTitleBarVisible has to
		/// come first to suppress them. Each further call with true builds another set.
		/// </summary>
		protected void SetPopupbase ( bool isPopup )
		{
			IsPopup = isPopup;
			if ( isPopup ) {
				InitScrPopupBase ();
			}
		}

		// common move function for screen
		Point m_pRefPt = new Point();
		/// <summary>
		/// Set by a mouse down on a movable screen; m_bCanMoveScreen becomes true only after the
		/// drag passes the sensitivity threshold.
		/// </summary>
		bool m_bMoving = false;
		bool m_bCanMoveScreen = false;
		/// <summary>
		/// Records the press point in the sending control's coordinates; hidden or non-movable
		/// screens ignore the press.
		/// </summary>
		void ChildControl_MouseDown( object sender , MouseEventArgs e )
		{
			if ( !Visible ) return;
			if ( !m_bMovable ) return;
			m_pRefPt.X = e.X;
			m_pRefPt.Y = e.Y;
			m_bMoving = true;
		}

		/// <summary>
		/// Ends the drag and clears the accumulated shift, so the next press starts from zero.
		/// </summary>
		void ChildControl_MouseUp( object sender , MouseEventArgs e )
		{
			if ( !Visible ) return;
			if ( !m_bMovable ) return;

			m_bMoving = false;
			m_bCanMoveScreen = false;
			ResetShiftOffset();
		}

		/// <summary>
		/// The screen saver sees every move, even without a drag. While dragging, the screen moves
		/// by the pointer's offset from the press point. Because the panel moves with the pointer,
		/// the pointer lands back near the press point in control coordinates, so each event
		/// applies only the new delta. Before the threshold is reached, the offset is only
		/// accumulated.
		/// </summary>
		void ChildControl_MouseMove( object sender , MouseEventArgs e )
		{
			Sys.ScreenSaver.MouseMove( sender , e );

			if ( !m_bMoving ) return;

			Point pntTemp = new Point( e.X , e.Y );
			if ( pntTemp == m_pRefPt ) return;
			if ( m_bCanMoveScreen ) {
				int nOffsetX = pntTemp.X - m_pRefPt.X;
				int nOffsetY = pntTemp.Y - m_pRefPt.Y;
				MoveScreen( Location.X + nOffsetX , Location.Y + nOffsetY );
			} else {
				CheckMouseMoveDistance( pntTemp );
			}
		}

		/// <summary>
		/// Rejects the whole move if any edge would leave the Platform screen area; on an 800-wide
		/// screen, a 724-wide panel accepts X from 0 to 76.
		/// </summary>
		void MoveScreen( int nX , int nY )
		{
			if ( ( nX < 0 ) ||
				( nX + Size.Width > Platform.nScrWidth ) ||
				( nY < 0 ) ||
				( nY + Size.Height > Platform.nScrHeight ) ) {
					return;
			} else {
				Location = new Point( nX , nY );
				this.Refresh();
			}
		}

		/// <summary>
		/// Subclasses set this to allow dragging; both mouse handlers return early while it is
		/// false.
		/// </summary>
		protected bool m_bMovable = false;
		private bool m_bShowTitle = true;
		private bool m_bShowCloseButton = true;

		Pen m_SelPen = new Pen( Color.Black );

		Button m_Btn_Close;
		/// <summary>
		/// Reads back 0 by 0 when no close button was built.
		/// </summary>
		protected Size CloseButtonSize 
		{
			set {
				if(m_Btn_Close != null)
				{
					m_Btn_Close.Size = value;
				}
			}
			get{
				if ( m_Btn_Close != null ) {
					return m_Btn_Close.Size;
				} else {
					return new Size( 0 , 0 );
				}
			}
		}
		//--------------
		Label m_Lab_Title;
		protected Size TitleSize 
		{
			set {
				if ( m_Lab_Title != null ) {
					m_Lab_Title.Size = value;
				}
			}
			get{
				if(m_Lab_Title != null)
				{
					return m_Lab_Title.Size;
				}
				return new Size(0,0);
			}
		}

		protected Point TitleLocation
		{
			get{
				if(m_Lab_Title != null)
				{
					return m_Lab_Title.Location;
				}
				return new Point(0,0);
			}
		}

		private bool m_bIsPopup = false;

		/// <summary>
		/// Sizes go through ReLayout so they scale with the display. The title font scales with
		/// MMIConfig.ScreenStretch, so a stretch of 1.5 gives 18 pt. The client area is set to the
		/// scaled 724 by 410 whether or not the button or title is built.
		/// </summary>
		void InitScrPopupBase()
		{
				if (m_bShowCloseButton)
				{
					m_Btn_Close = new Button();
					m_Btn_Close.TabIndex = 100;
					m_Btn_Close.Location = Calleno.MMICommon.Tools.ReLayout.Point(700, 0);
					m_Btn_Close.Size = Calleno.MMICommon.Tools.ReLayout.Size(30, 20);
					m_Btn_Close.Text = "X";
					m_Btn_Close.Click += new EventHandler(Btn_Close_Click);

					this.Controls.Add(m_Btn_Close);
				}

				if ( m_bShowTitle ) {
					m_Lab_Title = new Label();
					m_Lab_Title.Location = Calleno.MMICommon.Tools.ReLayout.Point( 2 , 2 );
					m_Lab_Title.Size = Calleno.MMICommon.Tools.ReLayout.Size( 730 , 20 );
					m_Lab_Title.TextAlign = ContentAlignment.TopCenter;
					m_Lab_Title.BackColor = Color.FromArgb( 0 , 128 , 255 );
					m_Lab_Title.ForeColor = Color.Black;
					m_Lab_Title.Font = new Font( MMIConfig.DefAppFontType , 12f * ( float ) MMIConfig.ScreenStretch , FontStyle.Regular );
				}
				ClientSize = Calleno.MMICommon.Tools.ReLayout.Size( 724 , 410 );
				this.Controls.Add( m_Lab_Title );
		}

		int m_nShiftX = 0;
		int m_nShiftY = 0;

		/// <summary>
		/// Adds the offset from the press point at every move event, not the step since the last
		/// event, so the sum grows quickly: moves to 10 and then 20 pixels right add 10 + 20 = 30.
		/// Either axis exceeding m_nSensitivity starts the real drag.
		/// </summary>
		private void CheckMouseMoveDistance( Point pTmpPt )
		{
			m_nShiftX += ( pTmpPt.X - m_pRefPt.X );
			m_nShiftY += ( pTmpPt.Y - m_pRefPt.Y );
			if ( ( Math.Abs( m_nShiftY ) > m_nSensitivity ) ||
				 ( Math.Abs( m_nShiftX ) > m_nSensitivity ) )
				m_bCanMoveScreen = true;
		}

		private void ResetShiftOffset()
		{
			m_nShiftX = 0;
			m_nShiftY = 0;
		}

		/// <summary>
		/// Evaluated once at construction; with MoveSensitivity 3 the threshold is 9 * 50 = 450
		/// accumulated pixels.
		/// </summary>
		private int m_nSensitivity = ( ( int ) Math.Pow( MMIConfig.MoveSensitivity , 2 ) ) * SENSI_Factor;
		private void ChangeCloseBtnVisible()
		{
			if ( m_Btn_Close != null )
				m_Btn_Close.Visible = m_bShowCloseButton;
		}

		/// <summary>
		/// A popup closes by asking the host to go back; subclasses can override this.
		/// </summary>
		protected virtual void Btn_Close_Click( object sender, EventArgs e )
		{
			RaiseBackPreScreen();
		}

		/// <summary>
		/// Only stores the flags; a call after SetPopupbase(true) does not hide what was already
		/// built.
		/// </summary>
		protected virtual void SetTitleBarVisible( bool isShow )
		{
			m_bShowTitle = isShow;
			m_bShowCloseButton = isShow;
		}
        
		/// <summary>
		/// Non-popups use the full panel. Popups are inset by 2 on the left and 3 on the right;
		/// with a 20-high title on a 724 by 410 panel the result is (2, 20, 719, 383). The title
		/// branch reads m_Lab_Title.Height, so the label must exist whenever m_bShowTitle is set.
		/// </summary>
		protected virtual Rectangle GetClientRect()
		{
			if ( !IsPopup ) {
				return new Rectangle( 0 , 0 , Width , Height );
			}
			Rectangle rectangle;

			if ( m_bShowTitle ) {
				rectangle = new Rectangle( 2 , m_Lab_Title.Height , Width - 5 , Height - m_Lab_Title.Height - 7 );
			} else {
				rectangle = new Rectangle( 2 , 3 , Width - 5 , Height - 7 );
			}
			return rectangle;
		}

		/// <summary>
		/// The sender argument is ignored; null is passed on instead.
		/// </summary>
		protected void RaisePutHint( object sender , HintEventArgs e )
		{
			if ( DoPutHint != null ) {
				DoPutHint( null , e );
			}
		}

		protected void RaiseChangeFenu( string szFenu )
		{
			if ( DoChangeFenu != null ) {
				DoChangeFenu( szFenu );
			}
		}

		/// <summary>
		/// Re-raises with this screen as sender, whichever browser, cycle edit or file list
		/// produced the action.
		/// </summary>
		protected void RaiseBrowserAction( object sender , Calleno.OpenCNC.Forms.ActionEventArgs e )
		{
			if ( DoBrowserAction != null ) {
				DoBrowserAction( this , e );
			}
		}

		/// <summary>
		/// Cast to int for the controls: Hide is 0 and Show is 1.
		/// </summary>
		protected enum FakeFocus { HideFakeFocus, ShowFakeFocus }
		/// <summary>
		/// Acts on the currently active control and m_szFocusComponent; with Type None nothing
		/// happens.
		/// </summary>
		protected void SetFakeFocus(FakeFocus ShowOrHide)
		{
			if(ActiveBrowserOrCycleEdit == null) return;
			switch (ActiveBrowserOrCycleEdit.Type)
			{
				case BrowserType.Cycleedit:
					ActiveBrowserOrCycleEdit.Cycleedit.SetFakeFocus ( m_szFocusComponent, (int)ShowOrHide );
					break;
				case BrowserType.OCBrowser:
					ActiveBrowserOrCycleEdit.Browser.SetFakeFocus ( m_szFocusComponent, (int)ShowOrHide );
					break;
			}
		}

		[Obsolete("RaiseExitScreenEvent 廢棄, 請改用 RaiseBackPreScreen 及 RaiseChangeFenu", true)]
		protected void RaiseExitScreenEvent( object sender )
		{
		}

		[Obsolete("RaiseExitScreenWithoutFenuEvent 廢棄, 請改用 RaiseBackPreScreen", true)]
		protected void RaiseExitScreenWithoutFenuEvent( object sender )
		{
		}

		protected string RaiseReadInputLine ()
		{
			if ( DoReadInput != null ) {
				return DoReadInput();
			}
			return "";
		}

		protected void RaiseSendValueToInputLine(string szValue)
		{
			if (SendValueToInputLine!=null)
			{
				SendValueToInputLine(szValue);
			}
		}

		/// <summary>
		/// Sets the main title on the background browser, not on this screen's own title label.
		/// </summary>
		protected void PutMainTitle( string szTitle )
		{
			Sys.BackgndBrowser.PutMainTitle( szTitle );
		}

		[Obsolete("ReadInputLine 廢棄", true)]
		internal virtual void ReadInputLine ( string Value )
		{
		}

		#region private region
		#region define virtual function for timer
		/// <summary>
		/// Reloads every attached object once right away, then starts the timers. The error timer
		/// starts only if that reload left a text-file error, so the message box appears about 100
		/// ms later, outside the show sequence.
		/// </summary>
		private void UpdateTimerAndObjs()
		{
			UpdateObjs();
			TimerUpdate( true );

            if (m_bHasErr_TextFile)
            {
                m_tmr_CheckTextFileErr.Enabled = true;
            }
		}
        #endregion
		/// <summary>
		/// Does nothing while Machine.Status.isNotBusy is true. For text windows in Normal mode
		/// that are bound to one specific storage entry, the line number is the polled value minus
		/// one; any exception while polling sets it to 0.
		/// </summary>
		private void m_tmr_UpdateOCTextLineNo_Tick(object sender, EventArgs e)
		{
			if ( Machine.Status.isNotBusy ) return;
			for ( int i = 0; i < m_textsInfo.Count; i++ ) {
				Calleno.OpenCNC.Forms.OCText ocText = ( Calleno.OpenCNC.Forms.OCText ) ( m_textsInfo[ i ].obj );
				if ( ocText.OpMode == Calleno.OpenCNC.Forms.OCText.EOpMode.Normal && ( m_textsInfo[ i ].fileStorage.szType == "L" && m_textsInfo[ i ].fileStorage.nIndex == 4070 ) ) {
					try {
						ocText.LineNo = Calleno.OpenCNC.Cnc.State.Polling( 32 ) - 1;
					} catch {
						ocText.LineNo = 0;
					}
				}
			}
		}
        /// <summary>
        /// Refreshes simulations and text windows every second, but not file lists, which reload
        /// only on show.
        /// </summary>
        private void m_tmr_UpdateOCSimuAndOCText_Tick(object sender, EventArgs e)
        {
            UpdateObjs_SimuView();
            UpdateObjs_TextWnd();
        }

        /// <summary>
        /// Shows the stored message once, then clears the flag and stops itself until a later show
        /// finds a new error.
        /// </summary>
        private void m_tmr_CheckTextFileErr_Tick(object sender, EventArgs e)
        {
            if (m_bHasErr_TextFile)
            {
                ShowMessageBox.Show(m_szHintFileErr);
                m_bHasErr_TextFile = false;
                m_szHintFileErr = "";
                m_tmr_CheckTextFileErr.Enabled = false;
            }
        }

		private void UpdateObjs()
		{
			UpdateObjs_SimuView();
			UpdateObjs_TextWnd();
			UpdateObjs_LtView();
		}

		/// <summary>
		/// Each ReloadText call clears the shared error flag first, so after the loop the flag and
		/// hint reflect only the last text window processed.
		/// </summary>
		private void UpdateObjs_TextWnd()
		{
			int count = m_textsInfo.Count;
			for (int i = 0; i < count; i++)
				ReloadText(m_textsInfo[i]);
		}

		/// <summary>
		/// Hidden file lists are skipped.
		/// </summary>
		private void UpdateObjs_LtView()
		{
			int count = m_ltviewsInfo.Count;
			for ( int i = 0; i < count; i++ ) {
				if (m_ltviewsInfo[i].obj.Visible) 
					ReloadLtview( m_ltviewsInfo[ i ] );
			}
		}

		/// <summary>
		/// Mode and angles update even for hidden views; only visible ones may restart their
		/// simulation.
		/// </summary>
		private void UpdateObjs_SimuView()
		{
			int count = m_simusInfo.Count;
			for (int i = 0; i < count; i++)
			{
				UpdateMode(m_simusInfo[i].obj , m_simusInfo[i].mode, m_simusInfo[i].margin);
				UpdateAngle( m_simusInfo[ i ].obj , m_simusInfo[ i ].horzontalAngle , m_simusInfo[ i ].verticalAngle );
				if(m_simusInfo[i].obj.Visible)
					ReloadSimu(m_simusInfo[i]);
			}
		}
		
        /// <summary>
        /// A storage value containing a backslash is used as a full path, while a bare name such as
        /// "A.nc" becomes CurMainProgNC plus "\A.nc". The simulation restarts when the name differs
        /// (ignoring case) or the shown program's write time differs from the stored one. It
        /// returns true only after a restart.
        /// </summary>
        private bool ReloadSimu(SimuView.Info info)
        {
            Calleno.OpenCNC.Forms.OCSimuView ocSimu = (Calleno.OpenCNC.Forms.OCSimuView)info.obj;
            bool bNameChanged = false, bModifyTimeChanged = false;

            ComApi.StorageString ss = ComApi.GetStringFromStorage(info.fileStorage);
            if (ss.hr < 0) { return false; }

            string szFile;
            if ( ss.szVal.IndexOf( "\\" ) >= 0 ) {
                szFile = ss.szVal;
            } else {
                szFile = Paths.CncDir.CurMainProgNC + @"\" + ss.szVal;
            }

            // A missing file returns false before any comparison, leaving the running simulation
            // untouched.
            if (!System.IO.File.Exists(szFile)) return false;
			
            string szName = Disk.File.NameAndExt( szFile );
			if (!Str.Equ(szName, ocSimu.MainProgram, true))
				bNameChanged = true;

			// The time compared here comes from the program already shown, resolved under the main
			// program folder, while after a restart the stored time comes from the new file's
			// path.
			if (NcFile.LastWriteTime(Paths.CncDir.CurMainProgNC + @"\" + ocSimu.MainProgram) != info.currentFileModifyTime)
				bModifyTimeChanged = true;

			if (bNameChanged || bModifyTimeChanged)
			{
				ocSimu.MainProgram = szName;
				ocSimu.GroupID = 1;
				info.currentFileModifyTime = NcFile.LastWriteTime(szFile);
				ocSimu.Abort();
				ocSimu.Play( info.margin );
				return true;
			}

			return false;
		}

		private void ReloadLtview( LtView.Info info )
		{
			( ( Calleno.MMICommon.OBControl.OBFileList ) info.obj ).RefreshFileList();
		}

		/// <summary>
		/// Uses the same path rule as ReloadSimu, but bare names resolve under CurEditNC; the file
		/// reloads on a case-insensitive name change or a changed write time.
		/// </summary>
		private bool ReloadText( TextWnd.Info info )
		{
			Calleno.OpenCNC.Forms.OCText ocText = ( Calleno.OpenCNC.Forms.OCText ) info.obj;
			bool bNameChanged = false, bModifyTimeChanged = false;

			ComApi.StorageString ss = ComApi.GetStringFromStorage( info.fileStorage );
			if ( ss.hr < 0 ) { return false; }

			string szName;
			if ( ss.szVal.IndexOf( "\\" ) >= 0 )
				szName = ss.szVal;
			else
				szName = Paths.CncDir.CurEditNC + @"\" + ss.szVal;

            m_bHasErr_TextFile = false;
            m_szHintFileErr = "";
			if (!Str.Equ(szName, ocText.FileName, true))
				bNameChanged = true;

			if (NcFile.LastWriteTime(ocText.FileName) != info.currentFileModifyTime)
				bModifyTimeChanged = true;
			
			if (bNameChanged || bModifyTimeChanged)
			{
                try
                {
                    // nAxesGp picks the part of the file to load. A negative value loads the whole
                    // file, 1 loads from "BOF" to "$2", the current group count loads from its
                    // marker to "EOF", and any other n loads "$n" to "$n+1". For example, 2 with
                    // three groups loads "$2" to "$3".
                    int axisCNT = info.nAxesGp;
                    if (axisCNT < 0)
                    {
                        ocText.LoadFile(szName);
                    }
                    else if (axisCNT == 1)
                    {
                        ocText.LoadFile(szName, "BOF", "$2");
                    }
                    else
                    {
                        if (axisCNT == Machine.AxesGroup.CurrGpNum)
                        {
                            ocText.LoadFile(szName, "$" + axisCNT.ToString(), "EOF");
                        }
                        else
                        {
                            ocText.LoadFile(szName, "$" + axisCNT.ToString(), "$" + (axisCNT + 1).ToString());
                        }
                    }
                    info.currentFileModifyTime = NcFile.LastWriteTime(ocText.FileName);
                    return true;
                }
                catch (System.IO.FileNotFoundException)
                {
                    // A missing file gets the not-found message, and any other exception gets the
                    // binary-file message below. The stored time is not updated in either case, so
                    // the next tick tries the load again.
                    m_bHasErr_TextFile = true;
                    m_szHintFileErr = Calleno.OpenCNC.ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                    return false;
                }
                catch (Exception)
                {
                    m_bHasErr_TextFile = true;
                    m_szHintFileErr = Calleno.OpenCNC.ResMap.Lookup("MMI::AssignMain::IsBinaryFile");
                    return false;
                }
			}
            else
            {
                      return false;
            }
		}

		/// <summary>
		/// Each angle is read and applied on its own; a storage read with negative hr leaves that
		/// angle unchanged.
		/// </summary>
		private void UpdateAngle( Control obj , ComApi.Storage horzontalAngle , ComApi.Storage verticalAngle )
		{
			ComApi.StorageVal newAngle = ComApi.GetValFromStorage( horzontalAngle );
			if(newAngle.hr >= 0)
				( ( Calleno.OpenCNC.Forms.OCSimuView ) obj ).HorzontalAngle = ( double ) newAngle.nVal;
			newAngle = ComApi.GetValFromStorage( verticalAngle );
			if ( newAngle.hr >= 0 )
				( ( Calleno.OpenCNC.Forms.OCSimuView ) obj ).VerticalAngle = ( double ) newAngle.nVal;
		}

		/// <summary>
		/// Returns early if the read fails, the mode is unchanged, or it lies outside 0 to 4. Mode
		/// 3 switches off automatic margins and applies the info's fixed margin; any other mode
		/// turns automatic margins back on.
		/// </summary>
		private void UpdateMode( Control obj , ComApi.Storage modeStorage,Calleno.OpenCNC.Forms.OCSimuView.TObjectMargin margin )
		{
			int newMode;
			ComApi.StorageVal ss = ComApi.GetValFromStorage( modeStorage );
			if ( ss.hr < 0 ) return;
			newMode = ss.nVal;
			if ( (int)((Calleno.OpenCNC.Forms.OCSimuView)obj).OpMode == newMode ) return;
			if ( newMode < 0 || newMode > 4 ) return;
			( (Calleno.OpenCNC.Forms.OCSimuView)obj ).OpMode = ( Calleno.OpenCNC.Forms.OCSimuView.EOpMode ) newMode;
			if ( newMode == 3 )
			{
				( (Calleno.OpenCNC.Forms.OCSimuView)obj ).AutoMargin = false;
				( (Calleno.OpenCNC.Forms.OCSimuView)obj ).ObjectMargin = margin;
			}
			else
			{
				( (Calleno.OpenCNC.Forms.OCSimuView)obj ).AutoMargin = true;
			}
		}

		private void PreLoad()
		{
			if ( !MMIConfig.isScreenPreLoad( ScreenName ) ) return;
			LoadScreen();
		}

		/// <summary>
		/// A page load makes the loading browser active without changing m_szFocusComponent or the
		/// fake focus.
		/// </summary>
		private void Browser_OnPageLoad( object sender , Calleno.OpenCNC.Forms.OCBrowser.PageLoadEventArgs e )
		{
			ActiveBrowserOrCycleEdit.Type = BrowserType.OCBrowser;
			ActiveBrowserOrCycleEdit.Browser = (Calleno.OpenCNC.Forms.OCBrowser)sender;
		}

		/// <summary>
		/// A page change likewise makes the sending cycle edit active, leaving the focused
		/// component name as it was.
		/// </summary>
		private void CycleEdit_OnPageChanged( object sender , Calleno.OpenCNC.Forms.OCCycleEdit.PageEventArgs e )
		{
			ActiveBrowserOrCycleEdit.Type = BrowserType.Cycleedit;
			ActiveBrowserOrCycleEdit.Cycleedit = (Calleno.OpenCNC.Forms.OCCycleEdit)sender;
		}
		#endregion

		[ Obsolete("InitByParent() 廢棄, 請改用 Init" , true ) ]
		public virtual void InitByParent()
		{
		}

		[ Obsolete("LockScreen() 廢棄." , true ) ]
		public virtual void LockScreen()
		{
		}

		[ Obsolete("UnLockScreen() 廢棄." , true ) ]
		public virtual void UnLockScreen()
		{
		}

        [Obsolete("WriteInputModification() 廢棄.", true) ]
        public void WriteInputModification(string szFocusName, string szOldValue, string szNewValue)
        {
        
        }
	}
}

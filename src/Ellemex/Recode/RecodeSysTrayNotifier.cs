/*
 * Shows balloon notifications from a tray icon whose image comes from an icon resource embedded in
 * the entry assembly. ShowBalloonTip stores the title, text, timeout and auto-close flag in
 * fields, then shows the balloon. When the balloon appears, the BalloonTipShown handler reads
 * those fields and may start a one-shot timer that hides the icon. Closing the balloon stops that
 * timer. Click handlers are attached to both the icon and the balloon.
 */
using System;

using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;

namespace Ellemex.Recode
{
  public class RecodeSysTrayNotifier : IDisposable
  {
    NotifyIcon _notifyIcon = new NotifyIcon();
    System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();

    #region method for NotifyIcon
    public RecodeSysTrayNotifier()
    {
      // The resource is read from the entry assembly, not from the assembly that holds this class.
      // The icon is scaled to the system's small icon size.
      using (Stream nieroRecodeIcon = Assembly.GetEntryAssembly().GetManifestResourceStream(
        "Ellemex.Recode.Resources.Ellemex Recode.ico"))
      {
        _notifyIcon.Icon = new Icon(nieroRecodeIcon, SystemInformation.SmallIconSize);
      }
      _notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
      _notifyIcon.Visible = true;

      _notifyIcon.BalloonTipShown += new EventHandler(NotifyIcon_BalloonTipShown);
      _notifyIcon.BalloonTipClosed += new EventHandler(NotifyIcon_BalloonTipClosed);

      // The timer ticks on the UI thread, once, and hides the whole tray icon, not only the
      // balloon.
      _timer.Tick += new EventHandler(OnTimedEvent);
    }

    private void OnTimedEvent(object source, EventArgs e)
    {
      _timer.Enabled = false;
      _notifyIcon.Visible = false;
    }

    private void NotifyIcon_BalloonTipShown(object sender, EventArgs e)
    {
      // This reads the fields stored by the most recent ShowBalloonTip call. The timer therefore
      // runs only when that call asked for auto-close with a positive timeout, the same case in
      // which it set the timer interval.
      if (_timeOut > 0 && _closeWoMouseKeyboard)
      {
        _timer.Enabled = true;
      }
    }

    private void NotifyIcon_BalloonTipClosed(object sender, EventArgs e)
    {
      _timer.Enabled = false;
    }

    private string _title;
    private string _text;
    private int _timeOut;
    private bool _closeWoMouseKeyboard;

    #endregion

    #region public interfaces
    public bool ShowBalloonTip(string title, string text, int timeOut, bool closeWoMouseKeyboard = false)
    {
      _title = title;
      _text = text;
      // A negative timeout is rejected after the title and text are stored in fields, but before
      // the icon's balloon properties are changed.
      if (timeOut < 0)
        return false;
      _timeOut = timeOut;

      _notifyIcon.BalloonTipTitle = _title;
      _notifyIcon.BalloonTipText = _text;

      if(closeWoMouseKeyboard && timeOut > 0)
      {
        _timer.Interval = _timeOut;
      }

      _closeWoMouseKeyboard = closeWoMouseKeyboard;

      // The icon is made visible again here because the timer's tick handler may have hidden it
      // after an earlier balloon.
      _notifyIcon.Visible = true;
      _notifyIcon.ShowBalloonTip(_timeOut);
      return true;
    }

    public void AddClickEvent(EventHandler clickEventHandler)
    {
      _notifyIcon.Click += clickEventHandler;
      _notifyIcon.BalloonTipClicked += clickEventHandler;
    }

    public void RemoveClickEvent(EventHandler clickEventHandler)
    {
      _notifyIcon.Click -= clickEventHandler;
      _notifyIcon.BalloonTipClicked -= clickEventHandler;
    }
    #endregion

    private bool _disposed;
    public void Dispose()
    {
      if (!_disposed)
      {
        _disposed = true;
        _notifyIcon.Dispose();
        _timer.Dispose();
      }
      // Called even on repeated calls.
      GC.SuppressFinalize(this);
    }

    public String Tooltip
    {
      get { return _notifyIcon.Text; }
      set { _notifyIcon.Text = value; }
    }
  }
}

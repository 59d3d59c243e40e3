using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Views;
using System;

namespace Cyvator.qdex.Core.Pager
{
  /// <summary>
  /// The main page container.
  /// </summary>
  public interface IQViewPager
  {

    /// <summary>
    /// Loads the page for the specified URL.
    /// </summary>
    /// <param name="url">The URL of the document to navigate to.</param>
    /// <param name="entityName">The "unique" name for the page (used for looking up later).</param>
    void NavigateTo( string url, string entityName );

    /// <summary>
    /// Loads the page for the specified model, setting its binding context to the specified model.
    /// </summary>
    /// <param name="model">The data model (aka binding context) of the specified document to use.</param>
    /// <param name="entityName">The "unique" name for the page (used for looking up later).</param>
    void NavigateTo( IQBindable model, string entityName );

    /// <summary>
    /// Loads the page at the specified index, setting its binding context to the specified model.
    /// </summary>
    /// <remarks>No model is required if the target page does not use bindings.</remarks>
    /// <param name="index">The index of the page to navigate to. A negative index will navigate to the page before the last page that is has been linked to (i.e. **index** = 0 will go back to the most recent page). </param> 
    /// <param name="entityName">The "unique" name for the page (used for looking up later).</param>
    /// <param name="model">The data model (aka binding context) of the specified document to use.</param>
    void GotoPage( int index, string entityName, IQBindable model = null );

    /// <summary>
    /// Scroll state of the pager: IDLE, MOVING or SETTLING.
    /// </summary>
    QPagerState PagingState { get; }

    event PagerStateChangedHandler      OnPagerStateChanged;
    /// <summary>
    /// With several subscribers a multicast invoke returns only the last handler's page, so
    /// subscribe one handler.
    /// </summary>
    event PageRequestedHandler          OnPageRequested;
    event PageDisposedHandler           OnPageDisposed;
    /// <summary>
    /// Unlike the three delegate-typed events above, this one uses the standard EventHandler
    /// pattern with QPageChangedEventArgs.
    /// </summary>
    event EventHandler<QPageChangedEventArgs> OnPageChanged;

    /// <summary>
    /// Pages are checked by index alone, the same way OnPageDisposed reports them.
    /// </summary>
    bool IsPageActive( int index );

  }

  /// <summary>
  /// The PageRequestedHandler is used when the View Pager and Native View Pingpong between the in-view page and the hwidth page 
  /// when scrolling.
  /// </summary>
  /// <param name="pageIndex">Index of the page requested.</param>
  /// <returns>A reference to the page instance for a specified index.</returns>
  public delegate IQViewPage PageRequestedHandler( int pageIndex );

  public delegate void PageDisposedHandler( int pageIndex );

  /// <summary>
  /// Handlers get the new state as an argument instead of reading PagingState.
  /// </summary>
  public delegate void PagerStateChangedHandler( QPagerState state );

}

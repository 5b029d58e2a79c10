/*
 * Slides a bottom drawer between three vertical stops by animating DrawerContainer's TranslationY:
 * collapsed shows an 80-unit strip, peek shows a third of the view's height, and open leaves an
 * 80-unit gap at the top. The stops are measured on the first size change. Tapping the handle or
 * swiping the grid picks the next stop from the current offset, and the public Open, Peek and
 * Close methods run the same 250 ms animation.
 */
namespace Pelrolia.Field.Common.Controls.Drawer;

public partial class BottomDrawer : ContentView
{
    private double _peekHeight;
    private double _fullHeight;
    /// <summary>
    /// _collapsedHeight is both the strip left visible when closed and the gap left above the
    /// drawer when open.
    /// </summary>
    private double _collapsedHeight = 80;

    public BottomDrawer()
    {
        InitializeComponent();
        SizeChanged += OnSizeChanged;

        var tapGesture = new TapGestureRecognizer();
        tapGesture.Tapped += OnDrawerTapped;
        DrawerHandle.GestureRecognizers.Add(tapGesture);

        // Add swipe gestures to DrawerGrid
        var swipeUpGesture = new SwipeGestureRecognizer { Direction = SwipeDirection.Up };
        swipeUpGesture.Swiped += OnSwipedUp;
        DrawerGrid.GestureRecognizers.Add(swipeUpGesture);

        var swipeDownGesture = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
        swipeDownGesture.Swiped += OnSwipedDown;
        DrawerGrid.GestureRecognizers.Add(swipeDownGesture);
    }

    private void OnSizeChanged(object sender, EventArgs e)
    {
        if (_peekHeight == 0 || _fullHeight == 0)
        {
            // With Height 900, peek is 300 and full is 820, so the stops sit at TranslationY 820
            // (closed), 600 (peek) and 80 (open). This runs only while a height is still zero, so
            // later resizes keep these values.
            _peekHeight = Height / 3;
            _fullHeight = Height - _collapsedHeight;
            DrawerContainer.TranslationY = Height - _collapsedHeight; 
        }
    }

    private async void OnDrawerTapped(object sender, EventArgs e)
    {
        // A tap cycles closed, peek, open, closed. Offsets are compared exactly, so a position
        // between stops, such as mid-animation, falls through to closing.
        if (DrawerContainer.TranslationY == Height - _collapsedHeight)
        {
            await PeekDrawer();
        }
        else if (DrawerContainer.TranslationY == Height - _peekHeight)
        {
            await OpenDrawer();
        }
        else
        {
            await CloseDrawer();
        }
    }

    private async void OnSwipedUp(object sender, SwipedEventArgs e)
    {
        if (DrawerContainer.TranslationY == Height - _collapsedHeight)
        {
            await PeekDrawer();
        }
        else
        {
            await OpenDrawer();
        }
    }

    private async void OnSwipedDown(object sender, SwipedEventArgs e)
    {
        // A swipe down from open steps back to peek. From peek or any other offset it collapses.
        if (DrawerContainer.TranslationY == Height - _fullHeight)
        {
            await PeekDrawer();
        }
        else
        {
            await CloseDrawer();
        }
    }

    public async Task OpenDrawer()
    {
        await DrawerContainer.TranslateTo(0, Height - _fullHeight, 250, Easing.CubicInOut);
    }

    public async Task PeekDrawer()
    {
        await DrawerContainer.TranslateTo(0, Height - _peekHeight, 250, Easing.CubicInOut);
    }

    public async Task CloseDrawer()
    {
        await DrawerContainer.TranslateTo(0, Height - _collapsedHeight, 250, Easing.CubicInOut);
    }

    /// <summary>
    /// Expose the drawer's content so it can be set externally.
    /// </summary>
    public new View DrawerContent
    {
        get => DrawerContentView.Content;
        set => DrawerContentView.Content = value;
    }
}

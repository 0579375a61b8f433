/*
 * Shows the notes from App.xElementDataItems as a carousel of 3D cards and handles the pointer
 * input that drives it. Ini3DObjs builds one DynamicVisual3D per data element into a
 * CircularArrayList. Create, edit and remove calls reorder that list, renumber the cards and call
 * ReLayout, which animates a window of up to layoutNotesNum cards around a target index with one
 * storyboard. A press picks a card: a horizontal move swipes the carousel, and a vertical move
 * drags a translucent copy that can be dropped on the edit or trash buttons of viewCon.
 * CurrentMidIndex and currentDargEle link layout and input.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Documents;

namespace BRINEVO
{
    /// <summary>
    /// Viewport3DPanel.xaml 的互動邏輯
    /// </summary>
    public partial class Viewport3DPanel : Viewport3D
    {
        /// <summary>
        /// Supplies the EditBtn and TrashBtn borders and the button handlers that the click and
        /// drop code calls, so it has to be set before pointer input reaches this panel.
        /// </summary>
        public NotesList viewCon;

        /// <summary>
        /// The card last pressed, or the card placed in the middle by the latest layout; the click,
        /// swipe and drag code acts on it.
        /// </summary>
        public DynamicVisual3D currentDargEle;

        /// <summary>
        /// All cards in display order. A card's position here is the index it gets from SetIndex,
        /// and it is the index that ReLayout and CurrentMidIndex refer to.
        /// </summary>
        public CircularArrayList dynamicVisual3DList;

        /// <summary>
        /// Static flag that each method of this class sets to true only for the length of its
        /// ReLayout call.
        /// </summary>
        public static bool isModifed = false;

        public static readonly DependencyProperty CurrentMidIndexProperty =
            DependencyProperty.Register("CurrentMidIndex", typeof(int), typeof(Viewport3DPanel));

        /// <summary>
        /// List index of the middle card, written by LayoutDynamiceVisual3D when it places the card
        /// whose distance to the middle is zero.
        /// </summary>
        public int CurrentMidIndex
        {
            set
            {
                SetValue(CurrentMidIndexProperty, value);
            }

            get
            {
                return (int)GetValue(CurrentMidIndexProperty);
            }
        }

        /// <summary>
        /// Most cards shown at once. With 11 there are 5 on each side of the middle; ReLayout uses
        /// fewer when the list is shorter.
        /// </summary>
        public readonly int layoutNotesNum = 11;

        /// <summary>
        /// Storyboard of the last layout; a new layout is dropped while this one is still active.
        /// </summary>
        private Storyboard prevStory = new Storyboard();

        public Viewport3DPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Loads every note, newest first, into the card list and lays it out with index 0 in the
        /// middle.
        /// </summary>
        public void Ini3DObjs()
        {
            // The handlers are added on every call, so calling Ini3DObjs more than once runs each
            // handler more than once per event.
            InitAdornerDragDropEvent();

            // With no data it returns before any card list is created.
            if (App.xElementDataItems == null)
            {
                return;
            }

            // get data
            var eles = from el in App.xElementDataItems.Elements()
                       orderby new DateTime(long.Parse(el.Attribute("ModifyDateTime").Value)) descending
                       select el;

            // Each element needs a ModifyDateTime attribute holding a tick count that parses as
            // long. The sorted query is enumerated here by Count and again by the loop.
            int eleCount = eles.Count();
            dynamicVisual3DList = new CircularArrayList(eleCount);

            double totalHeight = viewport3D.Height;
            double halfHeight = totalHeight / 2;
            int counter = 0;

            foreach (var ele in eles)
            {
                // counter gives each card its starting list index, so the newest note gets 0.
                DynamicVisual3D d = new DynamicVisual3D(viewport3D, ele, counter, halfHeight, totalHeight);
                dynamicVisual3DList.Add(d);

                counter++;
            }

            // set layout parameters
            DynamicVisual3D.BuildParameters(layoutNotesNum);

            isModifed = true;

            ReLayout(0);

            isModifed = false;

        }

        /// <summary>
        /// Sets each card's index to its list position. It is needed after every insert or remove,
        /// because a click compares GetIndex with CurrentMidIndex.
        /// </summary>
        private void RefreshMediaNote()
        {
            for (int i = 0; i < dynamicVisual3DList.Count; ++i)
            {
                DynamicVisual3D d = (dynamicVisual3DList[i] as DynamicVisual3D);
                d.SetIndex(i);
            }
        }

        /// <summary>
        /// Adds a card for a new note at the front and centres it. For example, with 12 cards the
        /// new one becomes index 0, the former index 0 becomes 1, and ReLayout(0) puts the new card
        /// in the middle.
        /// </summary>
        public void CreateXElement(XElement noteEle)
        {
            #region calculate basic height and position parameters

            double totalHeight = viewport3D.Height;
            double halfHeight = totalHeight / 2;

            #endregion

            DynamicVisual3D d = new DynamicVisual3D(viewport3D, noteEle, 0, halfHeight, totalHeight);

            dynamicVisual3DList.Insert(0, d);

            RefreshMediaNote();

            isModifed = true;

            ReLayout(0);

            isModifed = false;
        }

        /// <summary>
        /// Rebuilds the card's visual from the edited element and moves the card to the front, so
        /// the edited note is shown in the middle. The same DynamicVisual3D object is kept and only
        /// its selfVisual3D is replaced.
        /// </summary>
        public void EditXElement(DynamicVisual3D d3D, XElement xEle)
        {
            double totalHeight = viewport3D.Height;
            double halfHeight = totalHeight / 2;

            dynamicVisual3DList.Remove(d3D);
            // The old visual leaves the viewport children before the new one is inserted at
            // children index 0.
            viewport3D.Children.Remove(d3D.selfVisual3D);
            d3D.RemoveMediaNote(null, null);
            var newVisual3D = d3D.CreateViewport2DVisual3D(xEle);
            viewport3D.Children.Insert(0, newVisual3D);
            d3D.selfVisual3D = newVisual3D;

            dynamicVisual3DList.Insert(0, d3D);

            RefreshMediaNote();

            isModifed = true;

            ReLayout(0);

            isModifed = false;
        }

        /// <summary>
        /// Takes a card out and lays the rest out again around the current middle index. ReLayout
        /// wraps an index past the end: with 5 cards and middle 4, removing one leaves 4 cards and
        /// index 4 becomes 0. If no card is left, ReLayout returns at once.
        /// </summary>
        public void RemoveNoteXElement(DynamicVisual3D d3D)
        {
            // the delete process, for this note can never shown again, the data need to be deleted
            d3D.SetIsUse(false);

            dynamicVisual3DList.Remove(d3D);

            d3D.RemoveMediaNote(null, null);

            RefreshMediaNote();

            isModifed = true;

            ReLayout(CurrentMidIndex);

            isModifed = false;
        }

        /// <summary>
        /// Brings the card at arrIdx to the middle of a window of up to layoutNotesNum cards. It
        /// wraps the index into range and gets the step count from the current middle with GetStep.
        /// The target card's own distance sign sets the list direction, and the start index is
        /// computed before LayoutDynamiceVisual3D places the cards.
        /// </summary>
        public void ReLayout(int arrIdx)
        {
            int itemCount = dynamicVisual3DList.Count;

            // An empty list has nothing to lay out, and the modulo below would divide by zero.
            if (itemCount == 0)
            {
                return;
            }

            bool isFullOut = (itemCount > layoutNotesNum);
            int arrLength = isFullOut ? layoutNotesNum : itemCount;

            ZeroMidCircularHandler.SetLength(arrLength);

            // C# % keeps the dividend's sign, hence adding itemCount. Example with 8 cards: -3
            // gives (8 + -3) % 8 = 5, and -11 gives -11 % 8 = -3, which also ends at 5.
            if (arrIdx < 0)
            {
                arrIdx = (itemCount + arrIdx % itemCount) % itemCount;
            }
            else
            {
                // Example: 19 with 8 cards wraps to 3.
                if (arrIdx >= itemCount)
                {
                    arrIdx = (arrIdx) % itemCount;
                }
            }

            // 差距
            int disToMid = ZeroMidCircularHandler.GetStep(CurrentMidIndex, arrIdx, itemCount);

            DynamicVisual3D d3D = dynamicVisual3DList[arrIdx] as DynamicVisual3D;

            // Falls back to the first card when the entry at arrIdx is not a DynamicVisual3D.
            if (d3D == null)
            {
                d3D = dynamicVisual3DList[0] as DynamicVisual3D;
            }

            // A target whose distance is zero or positive sets the forward direction; a negative
            // distance sets backward.
            int dynDisToMid = d3D.disToMidIndex;
            // Cards on each side of the middle: a window of 11 gives 5, and a window of 4 gives 1.
            int length = (arrLength - 1) / 2;

            if (dynDisToMid >= 0)
            {
                dynamicVisual3DList.SetForwardDirection(true);
            }
            else
            {
                dynamicVisual3DList.SetForwardDirection(false);
            }

            // Example: an 11-card window with arrIdx 7 gives 7 - 5 - 1 = 1. With 20 cards and
            // arrIdx 2 the result is -4, which wraps to 20 + (-4 % 20) = 16.
            int startIdx = arrIdx - length - 1;
            if (startIdx < 0)
            {
                startIdx = itemCount + startIdx % itemCount;
            }

            LayoutDynamiceVisual3D(startIdx, arrLength, disToMid, isFullOut);
        }

        /// <summary>
        /// Walks the list from startIdx with MoveNext. The first length cards get side distances
        /// from the list and are animated into the window, and every other card is marked
        /// OutOfWindow. All animations share one new storyboard, which starts at the end and
        /// becomes prevStory.
        /// </summary>
        private void LayoutDynamiceVisual3D(int startIdx, int length, int step, bool isFullOut)
        {
            // The cursor and side distance are set on the list before the active-storyboard check
            // below, so they change even when the layout is then dropped.
            dynamicVisual3DList.SetCurrentIdx(startIdx);

            dynamicVisual3DList.SetSideDisToMidIndex(length);


            if (prevStory != null)
            {
                try
                {
                    // A layout asked for while the previous animation runs is dropped. Any
                    // exception from the state query is ignored, and the layout goes on.
                    if (prevStory.GetCurrentState() == ClockState.Active)
                    {
                        return;
                    }
                }
                catch
                { 

                }
            }

            Storyboard s = new Storyboard();

            for (int i = 0; i < length; i++)
            {
                // Read before MoveNext; the list hands out successive distances, with 0 for the
                // middle card.
                int i_disToMidIndex = dynamicVisual3DList.GetSideDisToMidIndex();
                DynamicVisual3D d3D = (DynamicVisual3D)dynamicVisual3DList.MoveNext();
                d3D.SetStoryboard(s);

                // The old distance lets StartAni animate the card from its former slot to the new
                // one.
                int old_disToMidIndex = d3D.disToMidIndex;

                d3D.disToMidIndex = i_disToMidIndex;

                d3D.SetIsUse(true);

                #region start transform and animation

                d3D.StartAni(old_disToMidIndex, i_disToMidIndex, dynamicVisual3DList.GetForwardDirection(), step, isFullOut);

                #endregion

                // get the dargged element
                if (d3D.disToMidIndex == 0)
                {
                    // The middle card becomes the click and drag target, and its list position is
                    // stored as CurrentMidIndex.
                    currentDargEle = d3D;
                    CurrentMidIndex = dynamicVisual3DList.GetCurrentIdx();
                }
            }

            // Number of cards outside the window, 0 when every card fits.
            int idxOfOutNoteBegin = dynamicVisual3DList.Count - length;

            for (int i = 0; i < idxOfOutNoteBegin; i++)
            {
                DynamicVisual3D outDynamicVisual3D = (DynamicVisual3D)dynamicVisual3DList.MoveNext();
                outDynamicVisual3D.SetStoryboard(s);

                // OutOfWindow marks a note outside the window. It is animated out only on the
                // layout where it leaves, so notes already hidden are not animated again.
                int i_disToMidIndex = DynamicVisual3D.OutOfWindow;
                int old_disToMidIndex = outDynamicVisual3D.disToMidIndex;

                outDynamicVisual3D.disToMidIndex = i_disToMidIndex;
                outDynamicVisual3D.SetIsUse(false);

                if (old_disToMidIndex != DynamicVisual3D.OutOfWindow)
                {
                    outDynamicVisual3D.StartAni(old_disToMidIndex, i_disToMidIndex, dynamicVisual3DList.GetForwardDirection(), step, isFullOut);
                }

            }

            // One Begin starts every card's animation together.
            s.Begin();

            prevStory = s;
        }

        #region mouse event

        /// <summary>
        /// Uses preview events so the panel sees input before the cards inside it do.
        /// </summary>
        public void InitAdornerDragDropEvent()
        {
            this.PreviewMouseDown += OnPreviewMouseButtonDown;
            this.PreviewMouseMove += OnPreviewMouseMove;
            this.PreviewMouseUp += OnPreviewMouseButtonUp;
            this.PreviewKeyDown += OnPreviewKeyDown;
        }

        /// <summary>
        /// Any key press ends a running drag and clears the pressed state.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            DragFinished(true);
        }

        /// <summary>
        /// A release after a drag drops the card. A release without a drag is a click: a click on
        /// the middle card calls the preview handler, and a click on any other card lays the list
        /// out again with that card in the middle.
        /// </summary>
        private void OnPreviewMouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDown)
            {
                if (_isDragging)
                {
                    DragFinished(false);
                }
                else
                {
                    _isDown = false;
                    if (currentDargEle != null)
                    {
                        int idx = currentDargEle.GetIndex();

                        if (idx == CurrentMidIndex)
                        {
                            // the high light preview
                            viewCon.PreviewBtn_Click(null, null);
                        }
                        else
                        {
                            ReLayout(idx);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While a button is held after a press on a card, the first move of more than 10 pixels
        /// decides the gesture: vertical starts a drag and horizontal swipes. The vertical test
        /// comes first, so a diagonal move past 10 pixels both ways drags.
        /// </summary>
        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                if (_isDown)
                {
                    if (currentDargEle != null)
                    {
                        int deltaToPixel = 10;
                        _currentPoint = Mouse.GetPosition(this);

                        // The gesture is decided only before a drag starts and while the mouse is
                        // not captured.
                        if (!_isDragging && !this.IsMouseCaptured)
                        {
                            // decide the drag or swap the middle-2d-visual
                            if (Math.Abs(_currentPoint.Y - _startPoint.Y) > deltaToPixel)
                            {
                                Viewport2DVisual3D visual3D = currentDargEle.GetVisual3D();
                                if (visual3D != null)
                                {
                                    // The card's visual is cast to MediaNote and hidden while its
                                    // adorner copy follows the pointer.
                                    MediaNote mn = (visual3D.Visual as MediaNote);
                                    mn.Visibility = Visibility.Hidden;
                                    _originalElement = mn.GetCardBorder();
                                    // From here _startPoint is relative to the card border, and
                                    // DragMoved subtracts it from the panel-relative pointer.
                                    _startPoint = Mouse.GetPosition(_originalElement);
                                    this.CaptureMouse();
                                    DragStarted();
                                }
                            }
                            else
                            {
                                double diff = _currentPoint.X - _startPoint.X;
                                if (Math.Abs(diff) > deltaToPixel)
                                {
                                    // Clearing _isDown allows one swipe per press; later moves do
                                    // nothing until the next press.
                                    _isDown = false;
                                    _startPoint = _currentPoint;

                                    int noteNum = dynamicVisual3DList.Count;

                                    if (noteNum == 0)
                                    {
                                        return;
                                    }

                                    // A swipe moves half a window. Example with 11 cards and
                                    // middle 3: a left swipe goes to (3 + 5) % 11 = 8, and a right
                                    // swipe to 3 - 5 = -2, which wraps to 9.
                                    int winNum = noteNum > layoutNotesNum ? layoutNotesNum : noteNum;

                                    int maxHalf = winNum / 2;
                                    int maxStep = maxHalf;

                                    if (diff < 0)
                                    {
                                        int idx = (CurrentMidIndex + maxStep) % noteNum;
                                        ReLayout(idx);
                                    }
                                    else
                                    {
                                        // For an even window other than 2, the right swipe is one
                                        // step shorter. A window of 4 steps 2 left but 1 right,
                                        // and a window of 2 steps 1 each way.
                                        if (winNum % 2 == 0)
                                        {
                                            if (winNum != 2)
                                            {
                                                if (maxStep == maxHalf)
                                                {
                                                    maxStep--;
                                                }
                                            }

                                        }

                                        int idx = CurrentMidIndex - maxStep;
                                        if (idx < 0)
                                        { 
                                            idx = noteNum + idx;
                                        }
                                        ReLayout(idx);
                                    }
                                    return;
                                }
                            }
                        }

                        // Once a drag runs, each move updates the adorner and the button
                        // highlights.
                        if (_isDragging)
                        {
                            DragMoved();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a 60% opaque adorner of the card border to this panel's adorner layer; the real
        /// card stays hidden until the drop.
        /// </summary>
        private void DragStarted()
        {
            _isDragging = true;
            _overlayElement = new UIElementAdorner(_originalElement);
            _overlayElement.Opacity = 0.6;
            this.Cursor = Cursors.Hand;

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            layer.Add(_overlayElement);
        }

        /// <summary>
        /// Moves the adorner by the pointer offset and swaps the edit and trash button backgrounds
        /// while the pointer is over them. Each swap is a 20 ms discrete key frame on
        /// Border.BackgroundProperty. The inEdit and inTrashcan flags make the restore image apply
        /// only once when the pointer leaves.
        /// </summary>
        private void DragMoved()
        {
            _overlayElement.LeftOffset = _currentPoint.X - _startPoint.X;
            _overlayElement.TopOffset = _currentPoint.Y - _startPoint.Y;

            // The highlight image is applied again on every move while the pointer stays over the
            // button.
            if (checkNoteGap(viewCon.EditBtn))
            {
                ObjectAnimationUsingKeyFrames brushKeyFrames = new ObjectAnimationUsingKeyFrames();
                brushKeyFrames.Duration = new Duration(TimeSpan.FromMilliseconds(20));

                DiscreteObjectKeyFrame keyFrame = new DiscreteObjectKeyFrame();
                keyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(20));

                BitmapImage brImg = new BitmapImage(new Uri(@"Image\Editing_02.png", UriKind.Relative));
                brImg.CacheOption = BitmapCacheOption.OnLoad;
                keyFrame.Value = new ImageBrush(brImg);
                brushKeyFrames.KeyFrames.Add(keyFrame);
                viewCon.EditBtn.BeginAnimation(Border.BackgroundProperty, brushKeyFrames);

                inEdit = true;
            }
            else
            {
                if (inEdit)
                {
                    ObjectAnimationUsingKeyFrames brushKeyFrames = new ObjectAnimationUsingKeyFrames();
                    brushKeyFrames.Duration = new Duration(TimeSpan.FromMilliseconds(20));

                    DiscreteObjectKeyFrame keyFrame = new DiscreteObjectKeyFrame();
                    keyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(20));

                    BitmapImage brImg = new BitmapImage(new Uri(@"Image\Editing_00.png", UriKind.Relative));
                    brImg.CacheOption = BitmapCacheOption.OnLoad;
                    keyFrame.Value = new ImageBrush(brImg);
                    brushKeyFrames.KeyFrames.Add(keyFrame);

                    viewCon.EditBtn.BeginAnimation(Border.BackgroundProperty, brushKeyFrames);

                    inEdit = false;
                }
            }

            // The same highlight and restore logic, for the trash button.
            if (checkNoteGap(viewCon.TrashBtn))
            {
                ObjectAnimationUsingKeyFrames brushKeyFrames = new ObjectAnimationUsingKeyFrames();
                brushKeyFrames.Duration = new Duration(TimeSpan.FromMilliseconds(20));

                DiscreteObjectKeyFrame keyFrame = new DiscreteObjectKeyFrame();
                keyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(20));

                BitmapImage brImg = new BitmapImage(new Uri(@"Image\Trashcan_01.png", UriKind.Relative));
                brImg.CacheOption = BitmapCacheOption.OnLoad;
                keyFrame.Value = new ImageBrush(brImg);
                brushKeyFrames.KeyFrames.Add(keyFrame);
                viewCon.TrashBtn.BeginAnimation(Border.BackgroundProperty, brushKeyFrames);

                inTrashcan = true;
            }
            else
            {
                if (inTrashcan)
                {
                    ObjectAnimationUsingKeyFrames brushKeyFrames = new ObjectAnimationUsingKeyFrames();
                    brushKeyFrames.Duration = new Duration(TimeSpan.FromMilliseconds(20));

                    DiscreteObjectKeyFrame keyFrame = new DiscreteObjectKeyFrame();
                    keyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(20));

                    BitmapImage brImg = new BitmapImage(new Uri(@"Image\Trashcan_00.png", UriKind.Relative));
                    brImg.CacheOption = BitmapCacheOption.OnLoad;
                    keyFrame.Value = new ImageBrush(brImg);
                    brushKeyFrames.KeyFrames.Add(keyFrame);

                    viewCon.TrashBtn.BeginAnimation(Border.BackgroundProperty, brushKeyFrames);

                    inTrashcan = false;
                }
            }
        }

        /// <summary>
        /// True when the pointer, relative to target, has y in (10, Height] and x in (0, Width -
        /// 10]. For a 60 by 60 border, (30, 5) is false and (30, 30) is true. The target has to be
        /// a Border, and if its Width or Height is NaN every comparison fails, so the result is
        /// false.
        /// </summary>
        private bool checkNoteGap(object target)
        {
            Border note = target as Border;
            Point m = Mouse.GetPosition(target as UIElement);
            double y = m.Y;
            double x = m.X;
            if ((y > 10 && x > 0) && (y <= note.Height && x <= (note.Width - 10)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Releases mouse capture. If a drag was running, over the edit button it calls
        /// EditBorderAnima. Over the trash button it animates the adorner and deletes on
        /// completion. Otherwise, even after the edit call, it removes the adorner and shows the
        /// card again. _isDown is cleared in every case.
        /// </summary>
        public void DragFinished(bool cancelled)
        {
            Mouse.Capture(null);
            this.Cursor = Cursors.Arrow;
            if (_isDragging)
            {
                _isDragging = false;
                // finish the process

                if(checkNoteGap(viewCon.EditBtn))
                {
                    viewCon.EditBorderAnima();
                }

                if (checkNoteGap(viewCon.TrashBtn))
                {
                    //删除加上动画, trashcan 
                    Point trashPoint = viewCon.TrashBtn.TranslatePoint(new Point(0, 0), this);
                    double left = trashPoint.X;
                    double top = trashPoint.Y;

                    // The cast needs the adorner's RenderTransform to be a MatrixTransform.
                    MatrixTransform mT = (MatrixTransform)_overlayElement.RenderTransform;

                    var matrixAnime = new MatrixAnimationUsingKeyFrames();
                    matrixAnime.Duration = new Duration(TimeSpan.FromMilliseconds(600));

                    // A name scope on the adorner lets the storyboard, started with the adorner,
                    // find the transform by the name MatrixT.
                    NameScope.SetNameScope(_overlayElement, new NameScope());
                    _overlayElement.RegisterName("MatrixT", mT);

                    Storyboard.SetTargetName(matrixAnime, "MatrixT");
                    Storyboard.SetTargetProperty(matrixAnime, new PropertyPath(MatrixTransform.MatrixProperty));


                    // At 300 ms the card jumps to half size near the trash target's position in
                    // the panel. Completion fires at 600 ms, and only then is the adorner removed
                    // and the note deleted.
                    DiscreteMatrixKeyFrame d1 = new DiscreteMatrixKeyFrame();
                    d1.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300));
                    // The offset sits 80 pixels above and left of the trash button's top-left
                    // point in panel coordinates. For example, a button at (500, 300) gives (420,
                    // 220).
                    d1.Value = new Matrix(0.5, 0, 0, 0.5, left - 80, top - 80);
                    matrixAnime.KeyFrames.Add(d1);

                    Storyboard story = new Storyboard();
                    story.Children.Add(matrixAnime);
                    story.Completed += trashStory_Completed;

                    if (_overlayElement != null)
                    {
                        story.Begin(_overlayElement);
                    }

                    viewCon.TrashBorderAnima();
                }
                else
                {
                    if (_overlayElement != null)
                    {
                        AdornerLayer.GetAdornerLayer(this).Remove(_overlayElement);
                    }
                    _overlayElement = null;

                    if (currentDargEle != null)
                    {
                        Viewport2DVisual3D visual3D = currentDargEle.GetVisual3D();
                        if (visual3D != null)
                        {
                            MediaNote mn = (visual3D.Visual as MediaNote);
                            mn.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            _isDown = false;
        }

        /// <summary>
        /// The adorner stays referenced by _overlayElement after removal until the next DragStarted
        /// replaces it.
        /// </summary>
        private void trashStory_Completed(object sender, EventArgs e)
        {
            AdornerLayer.GetAdornerLayer(this).Remove(_overlayElement);
            viewCon.TrashBtn_Click(null, null);
        }


        /// <summary>
        /// Press point relative to the panel, then relative to the card border once a drag starts.
        /// </summary>
        private Point _startPoint;
        private Point _currentPoint;
        /// <summary>
        /// Set by a press on a card, and cleared by a release, a key press or a swipe.
        /// </summary>
        private bool _isDown;

        private UIElementAdorner _overlayElement;
        private bool _isDragging;
        private UIElement _originalElement;

        /// <summary>
        /// Whether each button currently shows its highlight image.
        /// </summary>
        private bool inTrashcan = false;
        private bool inEdit = false;

        /// <summary>
        /// Handles only presses whose source is the panel itself. The first card whose visual
        /// reports IsMouseOver becomes currentDargEle, and the press point is stored for gesture
        /// detection. A press outside every card leaves _isDown unchanged.
        /// </summary>
        private void OnPreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (e.Source == this)
            {

                UIElement elePressed = null;

                for (int i = 0; i < dynamicVisual3DList.Count; i++)
                {
                    DynamicVisual3D d3D = (dynamicVisual3DList[i] as DynamicVisual3D);
                    Viewport2DVisual3D visual3D = d3D.GetVisual3D();
                    if (visual3D != null)
                    {
                        elePressed = (visual3D.Visual as UIElement);

                        if (elePressed.IsMouseOver)
                        {
                            _isDown = true;
                            currentDargEle = d3D;
                            _startPoint = Mouse.GetPosition(this);
                            break;
                        }
                    }
                }
            }
        }

        #endregion
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Xml.Linq;

namespace BRINEVO
{
    /// <summary>
    /// One note in the 3D scene: a flat card whose 2D visual is a MediaNote, moved between the slots of the
    /// carousel window.
    /// </summary>
    public class DynamicVisual3D
    {
        /// <summary>
        /// disToMidIndex of a note outside the window.
        /// </summary>
        public const int OutOfWindow = 100000;

        // Slot places by side distance, in card half-widths; the first and last are the window's edges,
        // where notes enter and leave shrunk to nothing.
        private static double[] slotX, slotZ, slotAngle, slotScale;
        private static int slotOffset;

        public Viewport2DVisual3D selfVisual3D;

        /// <summary>
        /// 0 in the middle, negative on the left, positive on the right, 100000 outside the window.
        /// </summary>
        public int disToMidIndex = OutOfWindow;

        private Viewport3D viewport;
        private int index;
        private double cardHalfHeight, cardHalfWidth;
        private Storyboard storyboard;

        private ScaleTransform3D scale = new ScaleTransform3D(0, 0, 1);
        private AxisAngleRotation3D rotation = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);
        private TranslateTransform3D translate = new TranslateTransform3D();
        private Transform3DGroup transform = new Transform3DGroup();

        public DynamicVisual3D(Viewport3D viewport, XElement note, int index, double halfHeight, double totalHeight)
        {
            this.viewport = viewport;
            this.index = index;
            // The panel's camera sees 8 units across at z = 0; the card takes four fifths of the panel's height.
            cardHalfHeight = (halfHeight - totalHeight / 10) * 8 / viewport.Width;

            transform.Children.Add(scale);
            transform.Children.Add(new RotateTransform3D(rotation));
            transform.Children.Add(translate);

            selfVisual3D = CreateViewport2DVisual3D(note);
            viewport.Children.Add(selfVisual3D);
        }

        /// <summary>
        /// Works out the places of a window of the given number of slots, and of its two edges.
        /// </summary>
        public static void BuildParameters(int slots)
        {
            slotOffset = (slots - 1) / 2 + 1;
            slotX = new double[slots + 2];
            slotZ = new double[slots + 2];
            slotAngle = new double[slots + 2];
            slotScale = new double[slots + 2];

            for (int i = 0; i < slots + 2; i++)
            {
                int side = Math.Sign(i - slotOffset);
                int far = Math.Abs(i - slotOffset);

                // The middle note faces the viewer; the side notes are turned towards it and set back,
                // further with distance.
                slotX[i] = far == 0 ? 0 : side * (1.4 + 0.6 * (far - 1));
                slotZ[i] = far == 0 ? 0 : -(0.8 + 0.2 * (far - 1));
                slotAngle[i] = -side * 65;
                slotScale[i] = (i == 0 || i == slots + 1) ? 0 : 1;
            }
        }

        public Viewport2DVisual3D GetVisual3D()
        {
            return selfVisual3D;
        }

        /// <summary>
        /// A new visual showing the note, with this note's transform; the caller adds it to the viewport.
        /// </summary>
        public Viewport2DVisual3D CreateViewport2DVisual3D(XElement note)
        {
            MediaNote mediaNote = new MediaNote(note);
            Border card = mediaNote.GetCardBorder();
            cardHalfWidth = cardHalfHeight * card.Width / card.Height;

            MeshGeometry3D mesh = new MeshGeometry3D();
            mesh.Positions = new Point3DCollection(new Point3D[] { new Point3D(-cardHalfWidth, cardHalfHeight, 0), new Point3D(-cardHalfWidth, -cardHalfHeight, 0),
                                                                   new Point3D(cardHalfWidth, -cardHalfHeight, 0), new Point3D(cardHalfWidth, cardHalfHeight, 0) });
            mesh.TextureCoordinates = new PointCollection(new Point[] { new Point(0, 0), new Point(0, 1), new Point(1, 1), new Point(1, 0) });
            mesh.TriangleIndices = new Int32Collection(new int[] { 0, 1, 2, 0, 2, 3 });

            DiffuseMaterial material = new DiffuseMaterial(Brushes.White);
            Viewport2DVisual3D.SetIsVisualHostMaterial(material, true);

            Viewport2DVisual3D visual3D = new Viewport2DVisual3D();
            visual3D.Geometry = mesh;
            visual3D.Material = material;
            visual3D.Visual = mediaNote;
            visual3D.Transform = transform;
            return visual3D;
        }

        public void RemoveMediaNote(object sender, EventArgs e)
        {
            viewport.Children.Remove(selfVisual3D);
        }

        public void SetIndex(int index)
        {
            this.index = index;
        }

        public int GetIndex()
        {
            return index;
        }

        /// <summary>
        /// Only a note laid out in the window can be pressed.
        /// </summary>
        public void SetIsUse(bool isUse)
        {
            ((UIElement)selfVisual3D.Visual).IsHitTestVisible = isUse;
        }

        public void SetStoryboard(Storyboard storyboard)
        {
            this.storyboard = storyboard;
        }

        /// <summary>
        /// Adds to the storyboard the animations that move the note from its old slot to its new one. A note
        /// that comes into or leaves the window does so at the edge on its own side (the middle one on the
        /// side that forward gives: the notes move left when forward); one whose side distance jumps by more
        /// than the turn leaves at one edge and comes back at the other.
        /// </summary>
        public void StartAni(int oldDis, int newDis, bool forward, int step, bool isFullOut)
        {
            TimeSpan time = TimeSpan.FromMilliseconds(300 + 60 * Math.Abs(step));
            int leaveEdge = Math.Sign(oldDis) == 1 || (oldDis == 0 && !forward) ? slotX.Length - 1 : 0;
            int enterEdge = Math.Sign(newDis) == 1 || (newDis == 0 && forward) ? slotX.Length - 1 : 0;

            DependencyObject[] targets = { translate, translate, rotation, scale, scale };
            DependencyProperty[] properties = { TranslateTransform3D.OffsetXProperty, TranslateTransform3D.OffsetZProperty,
                                                AxisAngleRotation3D.AngleProperty, ScaleTransform3D.ScaleXProperty, ScaleTransform3D.ScaleYProperty };
            DoubleAnimationUsingKeyFrames[] animations = new DoubleAnimationUsingKeyFrames[targets.Length];
            for (int i = 0; i < targets.Length; i++)
            {
                animations[i] = new DoubleAnimationUsingKeyFrames();
                animations[i].Duration = new Duration(time);
                Storyboard.SetTarget(animations[i], targets[i]);
                Storyboard.SetTargetProperty(animations[i], new PropertyPath(properties[i]));
                storyboard.Children.Add(animations[i]);
            }

            Action<double, int, bool> addKeyFrame = (fraction, slot, jump) =>
            {
                double[] values = { slotX[slot] * cardHalfWidth, slotZ[slot] * cardHalfWidth, slotAngle[slot], slotScale[slot], slotScale[slot] };
                KeyTime keyTime = KeyTime.FromTimeSpan(TimeSpan.FromTicks((long)(time.Ticks * fraction)));
                for (int i = 0; i < animations.Length; i++)
                {
                    animations[i].KeyFrames.Add(jump ? (DoubleKeyFrame)new DiscreteDoubleKeyFrame(values[i], keyTime)
                                                     : new LinearDoubleKeyFrame(values[i], keyTime));
                }
            };

            if (newDis == OutOfWindow)
            {
                addKeyFrame(1, leaveEdge, false);
                return;
            }

            if (oldDis == OutOfWindow)
            {
                addKeyFrame(0, enterEdge, true);
            }
            else if (Math.Abs(newDis - oldDis) > Math.Abs(step) + 1)
            {
                addKeyFrame(0.5, leaveEdge, false);
                addKeyFrame(0.5, enterEdge, true);
            }
            addKeyFrame(1, newDis + slotOffset, false);
        }
    }
}

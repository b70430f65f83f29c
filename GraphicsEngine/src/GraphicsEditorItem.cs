/*
 * Draws and drives the on-canvas editing adornments for one selected graphics object: a dashed
 * outline, a name label, a rotate icon, eight resize notches and two alignment guide lines. The
 * EditingObject setter restyles these for layer objects. Compose positions them from the object's
 * edit bounds, and Render sizes and draws them. MouseDown picks a notch, the rotate icon or the
 * object itself, and opens an undo group for the properties about to change. MouseMove applies the
 * resize or rotation and reports the edit to the user interface, and MouseUp commits the group
 * when the drag's End reports true. ConfigureAlignment shows guide lines and nudges the bounds by
 * snap adjustments, reversing them once the accumulated shift passes 5 units.
 */
using System;
using System.Runtime.CompilerServices;

namespace GraphicsEngine
{
    public class GraphicsEditorItem : GraphicsEditorBase
    {
        /// <summary>
        /// The object whose adornments are drawn and whose bounds are changed. The mouse handlers
        /// read it without a null check, so EditingObject must be set before they are called.
        /// </summary>
        private GraphicsObject m_Object;
        /// <summary>
        /// Dashed rectangle that tracks the edit bounds. The EditingObject setter switches its
        /// colour and thickness between layer and non-layer objects.
        /// </summary>
        private RectangleObject m_Outline;

        /// <summary>
        /// Eight resize handles, placed by Compose in this order: 0 top-left, 1 top-middle, 2
        /// top-right, 3 middle-left, 4 middle-right, 5 bottom-left, 6 bottom-middle, 7
        /// bottom-right.
        /// </summary>
        private EditNotch[] m_Notches;

        /// <summary>
        /// Side length of each square notch. Compose subtracts 8, half of this, to centre the
        /// middle notches on an edge.
        /// </summary>
        private const int NOTCH_WIDTH = 16;

        /// <summary>
        /// Height of the label rectangle. Compose also uses it as the Y threshold below which the
        /// label moves inside the outline instead of above it.
        /// </summary>
        private const int LABEL_HEIGHT = 30;

        /// <summary>
        /// Label width. Compose also uses it to place the rotate icon just right of the label.
        /// </summary>
        private const int LABEL_WIDTH = 200;

        private const int LABEL_FONT_SIZE = 28;

        /// <summary>
        /// Font size used for names longer than 12 characters so they fit the fixed label width
        /// without wrapping.
        /// </summary>
        private const int LABEL_FONT_SIZE_SMALL = 20;

        private GraphicsDrag m_Drag;

        /// <summary>
        /// Notch grabbed in MouseDown. Its Index selects the resize case in MouseMove, and its
        /// Cursor is reapplied on every move.
        /// </summary>
        private EditNotch m_DragNotch;

        /// <summary>
        /// Width divided by height, captured at MouseDown. Shift-resizing of corner notches uses it
        /// to keep the original proportions.
        /// </summary>
        private float m_DragAspectRatio;

        private GraphicsEditorUndo m_Undo;

        private bool m_EditMode;

        private GraphicsUserInterface m_UserInterface;

        private RectangleObject m_Label;

        private TextObject m_LabelText;

        /// <summary>
        /// Guide lines: element 0 is the vertical line for an X match and element 1 the horizontal
        /// line for a Y match. Both stay hidden until SetAlignmentRectangle shows them.
        /// </summary>
        private RectangleObject[] m_Alignment;

        /// <summary>
        /// Running sum of snap adjustments applied while alignment stays enabled.
        /// ConfigureAlignment compares it against 5 units to decide when to release the snap.
        /// </summary>
        private GraphicsVector2 m_AlignmentTotalAdjustment;

        /// <summary>
        /// True while a snap is in effect. ConfigureAlignment uses it to choose between
        /// accumulating the running sum and restarting it.
        /// </summary>
        private bool m_AlignmentEnabled;

        /// <summary>
        /// Alignment target points from the editor, computed once per resize drag in MouseDown and
        /// passed back on every move.
        /// </summary>
        private GraphicsVector2[] m_AlignmentDst;

        /// <summary>
        /// Rotate handle icon. The EditingObject setter hides it for layer objects.
        /// </summary>
        private ImageObject m_Rotate;

        /// <summary>
        /// Drag state for rotation, kept separate from the resize drag so MouseMove and MouseUp can
        /// tell the two gestures apart.
        /// </summary>
        private GraphicsDrag m_RotateDrag;

        private GraphicsEditor m_Editor;
        public GraphicsObject EditingObject
        {
            get
            {
                return m_Object;
            }
            set
            {
                // Only clearing the selection calls EndEdit on the current object. This runs
                // before the identity check, and clearing leaves the old styling in place.
                if (value is null && m_Object is object)
                {
                    m_Object.EndEdit();
                }

                // The casts force a reference comparison rather than any overloaded equality.
                // Reassigning the same object returns without restyling.
                if ((object)value == (object)m_Object)
                {
                    return;
                }

                m_Object = value;
                if (m_Object is object)
                {
                    // Layers get a thicker dark green outline, a green label and no rotate handle.
                    // Every other object gets a thinner white outline, a blue label and a visible
                    // rotate handle.
                    if (m_Object is LayerObject)
                    {
                        m_Outline.StrokeBrush.Color = ColorF.DarkGreen;
                        m_Outline.StrokeThickness = 3f;
                        m_Label.Fill.Color = ColorF.DarkGreen;
                        m_Rotate.Visible = false;
                    }
                    else
                    {
                        m_Outline.StrokeBrush.Color = ColorF.White;
                        m_Outline.StrokeThickness = 2f;
                        m_Label.Fill.Color = ColorF.DarkBlue;
                        m_Rotate.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Creates every adornment once and registers each with AddDisp. The order is outline, two
        /// alignment lines, eight notches, label, label text and rotate icon. The label starts dark
        /// green until the EditingObject setter restyles it.
        /// </summary>
        public GraphicsEditorItem(GraphicsCompositionRenderBase c, GraphicsEditor e, GraphicsEditorUndo u, GraphicsUserInterface ui)
            : base(c)
        {
            m_Notches = new EditNotch[8];
            m_Drag = new GraphicsDrag();
            m_Alignment = new RectangleObject[2];
            m_AlignmentEnabled = false;
            m_RotateDrag = new GraphicsDrag();
            m_Editor = e;
            m_UserInterface = ui;
            m_Undo = u;
            m_Outline = new RectangleObject(c);
            m_Outline.Fill.Color = ColorF.Transparent;
            m_Outline.StrokeBrush.Color = ColorF.White;
            m_Outline.StrokeStyle.DashStyle = GraphicsDashStyle.Dash;
            m_Outline.StrokeThickness = 2f;
            AddDisp(m_Outline);
            int i = 0;
            // Runs exactly twice, filling both alignment line slots.
            do
            {
                m_Alignment[i] = new RectangleObject(c);
                m_Alignment[i].Fill.Color = ColorF.Green;
                m_Alignment[i].Visible = false;
                AddDisp(m_Alignment[i]);
                i = checked(i + 1);
            }
            while (i <= 1);
            int lastIndex = checked(m_Notches.Length - 1);
            for (int j = 0; j <= lastIndex; j = checked(j + 1))
            {
                // Each notch is tagged with its array index so MouseMove can map it to the edge or
                // corner being dragged.
                m_Notches[j] = CreateNotch(j);
                AddDisp(m_Notches[j].Rectangle);
            }

            m_Label = new RectangleObject(c);
            m_Label.Fill.Color = ColorF.DarkGreen;
            AddDisp(m_Label);
            m_LabelText = new TextObject(c);
            m_LabelText.Fill.Color = ColorF.White;
            m_LabelText.VerticalAlign = GraphicsVerticalAlign.Center;
            m_LabelText.TextAlign = GraphicsTextAlign.Center;
            AddDisp(m_LabelText);
            m_Rotate = new ImageObject(c);
            m_Rotate.Dimensions = new GraphicsVector(32f, 32f, 0f);
            ((GraphicsBitmapSource)m_Rotate.Bitmap).Source = "resource:rotate32";
            AddDisp(m_Rotate);
        }

        /// <summary>
        /// Builds a 16 by 16 white square with a dark grey 2-unit stroke and wraps it with its
        /// index. The cursor is assigned later by Compose.
        /// </summary>
        private EditNotch CreateNotch(int i)
        {
            EditNotch editNotch = new EditNotch(i);
            RectangleObject rectangleObject = new RectangleObject(m_Composition){Width = NOTCH_WIDTH, Height = NOTCH_WIDTH, Fill = { 
            Type = GraphicsBrushType.Color, Color = ColorF.White }, StrokeBrush = { Type = GraphicsBrushType.Color, Color = ColorF.DarkGray }, StrokeThickness = 2f};
            editNotch.Rectangle = rectangleObject;
            AddDisp(rectangleObject);
            return editNotch;
        }

        public bool LabelHitTest(GraphicsVector2 v)
        {
            return m_Label.HitTest(v);
        }

        /// <summary>
        /// True when the point falls on any of the eight notches. HitNotch returns the first match
        /// in index order.
        /// </summary>
        public bool NotchHitTest(GraphicsVector2 v)
        {
            if (HitNotch(v) is object)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lays out all adornments from the current edit bounds on every call and does nothing when
        /// no object is selected. Depth is zeroed so every adornment sits on the flat canvas plane.
        /// </summary>
        public override void Compose(GraphicsContext ctx)
        {
            GraphicsObject editingObject = EditingObject;
            if (editingObject is null)
            {
                return;
            }

            GraphicsCubeF editBounds = editingObject.GetEditBounds();
            GraphicsVector location = editBounds.Location;
            location.Z = 0f;
            m_Outline.Location = location;
            m_Outline.Compose(ctx);
            // Canvas size, used below to detect bounds that touch or cross a canvas edge.
            GraphicsSize size = m_Composition.Size;
            // Uses the object's own Y, not the edit bounds. At Y = 20 the label sits at the
            // outline's top edge inside it; at Y = 100 it sits 30 units above. Either way it
            // starts 30 units right of the left edge.
            if (editingObject.Y <= LABEL_HEIGHT)
            {
                m_Label.Location = new GraphicsVector(location.X + 30f, location.Y, 0f);
            }
            else
            {
                m_Label.Location = new GraphicsVector(location.X + 30f, location.Y - LABEL_HEIGHT, 0f);
            }

            m_LabelText.Location = m_Label.Location;
            m_Label.Compose(ctx);
            m_LabelText.Compose(ctx);
            // The icon sits 30 + 200 + 8 = 238 units right of the left edge and 50 above the top.
            // For bounds at (100, 100) that is (338, 50).
            m_Rotate.Location = new GraphicsVector(location.X + 30f + LABEL_WIDTH + 8f, location.Y - 50f, 0f);
            m_Rotate.Compose(ctx);
            // When the bounds touch or exceed any canvas edge, notches are drawn inside the
            // outline so they stay on the canvas; otherwise they sit just outside it. Example:
            // bounds (100, 100, 200, 100) fully inside gives notch 0 at (84, 84), notch 1 at (192,
            // 84) and notch 7 at (300, 200). Bounds (0, 50, 200, 100) put notch 2 at (184, 50).
            if (editBounds.X <= 0f || editBounds.Y <= 0f || editBounds.Right >= size.Width || editBounds.Bottom >= size.Height)
            {
                m_Notches[0].Rectangle.Location = new GraphicsVector(location.X, location.Y, 0f);
                m_Notches[1].Rectangle.Location = new GraphicsVector((float)(location.X + editBounds.Width / 2f - 8.0), location.Y, 0f);
                m_Notches[2].Rectangle.Location = new GraphicsVector(location.X + editBounds.Width - NOTCH_WIDTH, location.Y, 0f);
                m_Notches[3].Rectangle.Location = new GraphicsVector(location.X, (float)(editBounds.Location.Y + editBounds.Height / 2f - 8.0), 0f);
                m_Notches[4].Rectangle.Location = new GraphicsVector(location.X + editBounds.Width - NOTCH_WIDTH, (float)(editBounds.Location.Y + editBounds.Height / 2f - 8.0), 0f);
                m_Notches[5].Rectangle.Location = new GraphicsVector(location.X, location.Y + editBounds.Height - NOTCH_WIDTH, 0f);
                m_Notches[6].Rectangle.Location = new GraphicsVector((float)(location.X + editBounds.Width / 2f - 8.0), location.Y + editBounds.Height - NOTCH_WIDTH, 0f);
                m_Notches[7].Rectangle.Location = new GraphicsVector(location.X + editBounds.Width - NOTCH_WIDTH, location.Y + editBounds.Height - NOTCH_WIDTH, 0f);
            }
            else
            {
                m_Notches[0].Rectangle.Location = new GraphicsVector(location.X - NOTCH_WIDTH, location.Y - NOTCH_WIDTH, 0f);
                m_Notches[1].Rectangle.Location = new GraphicsVector((float)(location.X + editBounds.Width / 2f - 8.0), location.Y - NOTCH_WIDTH, 0f);
                m_Notches[2].Rectangle.Location = new GraphicsVector(location.X + editBounds.Width, location.Y - NOTCH_WIDTH, 0f);
                m_Notches[3].Rectangle.Location = new GraphicsVector(location.X - NOTCH_WIDTH, (float)(editBounds.Location.Y + editBounds.Height / 2f - 8.0), 0f);
                m_Notches[4].Rectangle.Location = new GraphicsVector(location.X + editBounds.Width, (float)(editBounds.Location.Y + editBounds.Height / 2f - 8.0), 0f);
                m_Notches[5].Rectangle.Location = new GraphicsVector(location.X - NOTCH_WIDTH, location.Y + editBounds.Height, 0f);
                m_Notches[6].Rectangle.Location = new GraphicsVector((float)(location.X + editBounds.Width / 2f - 8.0), location.Y + editBounds.Height, 0f);
                m_Notches[7].Rectangle.Location = new GraphicsVector(location.X + editBounds.Width, location.Y + editBounds.Height, 0f);
            }

            // Corner notches get diagonal resize cursors and edge-middle notches get straight
            // ones. They are reassigned on every layout pass.
            m_Notches[0].Cursor = GraphicsCursor.SizeNWSE;
            m_Notches[1].Cursor = GraphicsCursor.SizeNS;
            m_Notches[2].Cursor = GraphicsCursor.SizeNESW;
            m_Notches[3].Cursor = GraphicsCursor.SizeWE;
            m_Notches[4].Cursor = GraphicsCursor.SizeWE;
            m_Notches[5].Cursor = GraphicsCursor.SizeNESW;
            m_Notches[6].Cursor = GraphicsCursor.SizeNS;
            m_Notches[7].Cursor = GraphicsCursor.SizeNWSE;
            for (int i = 0; i < m_Notches.Length; i = checked(i + 1))
            {
                m_Notches[i].Rectangle.Compose(ctx);
            }

            // Guide lines are laid out only while SetAlignmentRectangle has made them visible.
            if (m_Alignment[0].Visible)
            {
                m_Alignment[0].Compose(ctx);
            }

            if (m_Alignment[1].Visible)
            {
                m_Alignment[1].Compose(ctx);
            }
        }

        /// <summary>
        /// Scans notches in index order and returns the first whose bounds contain the point, or
        /// null. On a very small object where notches overlap, the lower index wins.
        /// </summary>
        private EditNotch HitNotch(GraphicsVector2 p)
        {
            foreach (EditNotch editNotch in m_Notches)
            {
                if (editNotch.Rectangle.Bounds.Contains(p))
                {
                    return editNotch;
                }
            }

            return null;
        }

        private bool HitRotate(GraphicsVector2 p)
        {
            if (m_Rotate.Bounds.Contains(p))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks in priority order: resize notch, then rotate icon, then the object's own input.
        /// It returns false when none applies. Each drag opens an undo group before adding the
        /// properties it may change, so MouseUp can commit them as one step.
        /// </summary>
        public bool MouseDown(GraphicsVector2 p)
        {
            EditNotch editNotch = HitNotch(p);
            if (editNotch is object)
            {
                m_DragNotch = editNotch;
                m_DragAspectRatio = m_Object.Width / m_Object.Height;
                m_Drag.Begin(p, false);
                m_Undo.Begin("修改尺寸");
                m_Undo.Add(m_Object, "Location");
                m_Undo.Add(m_Object, "Dimensions");
                // A layer's child objects also have their Location and Dimensions recorded, so
                // undoing a layer resize can restore them as well.
                if (m_Object is LayerObject)
                {
                    GraphicsObject[] objects = ((LayerObject)m_Object).Composition.Objects;
                    foreach (GraphicsObject o in objects)
                    {
                        m_Undo.Add(o, "Location");
                        m_Undo.Add(o, "Dimensions");
                    }
                }

                // Snap targets are computed once here for this object and reused on every resize
                // move of the drag.
                m_AlignmentDst = m_Editor.CreateAlignmentDstPoints(new GraphicsObject[1] { m_Object });
                return true;
            }

            if (HitRotate(p))
            {
                m_RotateDrag.Begin(p, false);
                m_Undo.Begin("旋转");
                // Only the rotation is recorded, because a rotate drag changes nothing else.
                m_Undo.Add(m_Object, "Transform.Rotate");
                return true;
            }

            // The object receives the press only while it is in its own editing mode, accepts
            // input and is under the pointer.
            if (m_Object.Editing && m_Object.InputSupport() && m_Object.HitTest(p))
            {
                m_Object.MouseDown(p);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles an active rotate drag first, then an active resize drag, then notch hover
        /// cursors, then forwarding to the object. It returns true whenever the move was consumed.
        /// </summary>
        public bool MouseMove(GraphicsVector2 p, bool shiftKey)
        {
            EditNotch editNotch;
            if (m_RotateDrag.Dragging)
            {
                // A zero delta falls through to the checks below instead of returning.
                GraphicsVector2 delta = m_RotateDrag.Move(p);
                if (delta != GraphicsVector2.Zero)
                {
                    GraphicsVector rotate = m_Object.Transform.Rotate;
                    // The larger-magnitude axis of the pointer delta counts as degrees and is
                    // subtracted from the current angle. Example: current 30 degrees and delta (3,
                    // -7) give angleDelta -7 and a new angle of 37.
                    float angleDelta = delta.X;
                    if (Math.Abs(delta.Y) > Math.Abs(delta.X))
                    {
                        angleDelta = delta.Y;
                    }

                    float degrees = GraphicsHelper.RadiansToDegrees(rotate.Z) - angleDelta;
                    if (shiftKey)
                    {
                        // Shift snaps to multiples of 45 degrees: 37 becomes round(0.82) * 45 =
                        // 45. Math.Round rounds halves to even, so 22.5 degrees snaps to 0 and
                        // 67.5 degrees snaps to 90.
                        degrees = (float)Math.Round(degrees / 45f) * 45f;
                    }

                    // The result is always a whole number of degrees before it is converted back
                    // to radians.
                    degrees = (float)Math.Round(degrees, 0);
                    rotate.Z = GraphicsHelper.DegreesToRadians(degrees);
                    m_Object.Transform.Rotate = rotate;
                    m_UserInterface.OnObjectsEdited();
                    return true;
                }
            }

            if (m_Drag.Dragging)
            {
                GraphicsVector2 delta = m_Drag.Move(p);
                if (delta != GraphicsVector2.Zero)
                {
                    // Each move starts from the current edit bounds and adds the delta. Left and
                    // top notches shift the location and shrink the size by the same amount, so
                    // the opposite edge stays fixed.
                    GraphicsCubeF editBounds = m_Object.GetEditBounds();
                    GraphicsVector dimensions = editBounds.Dimensions;
                    GraphicsVector location = editBounds.Location;
                    GraphicsAlignmentMode mode = GraphicsAlignmentMode.None;
                    int index = m_DragNotch.Index;
                    switch (index)
                    {
                        // Example: bounds (100, 100, 200, 100) with delta (10, -5) give location
                        // (110, 95) and size (190, 105). With Shift and ratio 2, widthIncrease =
                        // 105 * 2 - 190 = 20. The width becomes 210 and X becomes 90, so the right
                        // edge stays at 300.
                        case 0:
                            location.X += delta.X;
                            location.Y += delta.Y;
                            dimensions.X -= delta.X;
                            dimensions.Y -= delta.Y;
                            if (shiftKey)
                            {
                                float widthIncrease = dimensions.Y * m_DragAspectRatio - dimensions.X;
                                dimensions.X += widthIncrease;
                                location.X -= widthIncrease;
                            }

                            mode = GraphicsAlignmentMode.TopLeftSize;
                            break;
                        case 1:
                            location.Y += delta.Y;
                            dimensions.Y -= delta.Y;
                            mode = GraphicsAlignmentMode.TopSize;
                            break;
                        case 2:
                            location.Y += delta.Y;
                            dimensions.Y -= delta.Y;
                            dimensions.X += delta.X;
                            if (shiftKey)
                            {
                                // Shift derives the width from the height. Location.X is
                                // untouched, so the left edge stays fixed.
                                dimensions.X = dimensions.Y * m_DragAspectRatio;
                            }

                            mode = GraphicsAlignmentMode.TopRightSize;
                            break;
                        case 3:
                            location.X += delta.X;
                            dimensions.X -= delta.X;
                            mode = GraphicsAlignmentMode.LeftSize;
                            break;
                        case 4:
                            dimensions.X += delta.X;
                            mode = GraphicsAlignmentMode.RightSize;
                            break;
                        case 5:
                            {
                                location.X += delta.X;
                                dimensions.X -= delta.X;
                                dimensions.Y += delta.Y;
                                if (shiftKey)
                                {
                                    // Same proportional correction as the top-left case. Growing
                                    // leftward keeps the right edge in place.
                                    float widthIncrease = dimensions.Y * m_DragAspectRatio - dimensions.X;
                                    dimensions.X += widthIncrease;
                                    location.X -= widthIncrease;
                                }

                                mode = GraphicsAlignmentMode.BottomLeftSize;
                                break;
                            }
                        case 6:
                            dimensions.Y += delta.Y;
                            mode = GraphicsAlignmentMode.BottomSize;
                            break;
                        case 7:
                            dimensions.X += delta.X;
                            dimensions.Y += delta.Y;
                            if (shiftKey)
                            {
                                dimensions.X = dimensions.Y * m_DragAspectRatio;
                            }

                            mode = GraphicsAlignmentMode.BottomRightSize;
                            break;
                    }

                    dimensions.Min(GraphicsVector.One2D);
                    // The mode passed to the editor names which edges moved, so snapping adjusts
                    // those edges and not the whole position.
                    m_Object.EditResize(new GraphicsCubeF(location, dimensions));
                    if (GraphicsEditor.AlignLock)
                    {
                        m_Editor.ConfigureAlignment(new GraphicsObject[1] { m_Object }, m_AlignmentDst, mode);
                    }

                    m_UserInterface.OnObjectsEdited();
                }

                // The dragged notch's cursor is kept even when the pointer moved outside the
                // notch, and even on a zero delta.
                m_UserInterface.SetCursor(m_DragNotch.Cursor);
                return true;
            }

            editNotch = HitNotch(p);
            if (editNotch is object)
            {
                m_UserInterface.SetCursor(editNotch.Cursor);
                return true;
            }

            if (m_Object.Editing && m_Object.InputSupport() && m_Object.HitTest(p))
            {
                m_Object.MouseMove(p);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ends whichever drag is active and commits its undo group only when End reports true,
        /// then returns true. Otherwise it forwards the release to an editing object, hides the
        /// guide lines and returns false.
        /// </summary>
        public bool MouseUp()
        {
            if (m_Drag.Dragging)
            {
                if (m_Drag.End())
                {
                    m_Undo.Commit();
                }

                return true;
            }

            if (m_RotateDrag.Dragging)
            {
                if (m_RotateDrag.End())
                {
                    m_Undo.Commit();
                }

                return true;
            }

            if (m_Object.Editing && m_Object.InputSupport())
            {
                m_Object.MouseUp();
            }

            ConfigureAlignment(enabled: false, GraphicsAlignmentMode.None, default(GraphicsAlignSet), default(GraphicsAlignSet));
            return false;
        }

        /// <summary>
        /// Sizes and draws the adornments in the order they were laid out, doing nothing when no
        /// object is selected. The label is always 200 by 30 with unwrapped text.
        /// </summary>
        public override void Render(GraphicsContext ctx)
        {
            GraphicsObject editingObject = EditingObject;
            if (editingObject is null)
            {
                return;
            }

            GraphicsCubeF editBounds = editingObject.GetEditBounds();
            m_Outline.Dimensions = editBounds.Dimensions;
            m_Outline.Location = editBounds.Location;
            m_Outline.Render(ctx);
            m_Label.Dimensions = new GraphicsVector(LABEL_WIDTH, LABEL_HEIGHT, 0f);
            m_LabelText.Dimensions = m_Label.Dimensions;
            m_LabelText.Text = editingObject.Name;
            m_LabelText.WordWrapping = GraphicsWordWrapping.NoWrap;
            // Names over 12 characters use the smaller font. A 16-character name renders at size
            // 20, while a null or short name uses 28.
            if (editingObject.Name is object && editingObject.Name.Length > 12)
            {
                m_LabelText.FontSize = LABEL_FONT_SIZE_SMALL;
            }
            else
            {
                m_LabelText.FontSize = LABEL_FONT_SIZE;
            }

            m_Label.Render(ctx);
            m_LabelText.Render(ctx);
            m_Rotate.Render(ctx);
            for (int i = 0; i < m_Notches.Length; i = checked(i + 1))
            {
                m_Notches[i].Rectangle.Render(ctx);
            }

            if (m_Alignment[0].Visible)
            {
                // Visible guide lines are invalidated before each draw so their current position
                // and size are rendered.
                m_Alignment[0].Invalidate(InvalidatedType.Render);
                m_Alignment[0].Render(ctx);
            }

            if (m_Alignment[1].Visible)
            {
                m_Alignment[1].Invalidate(InvalidatedType.Render);
                m_Alignment[1].Render(ctx);
            }
        }

        /// <summary>
        /// Hides both guide lines and clears the enabled flag. The running adjustment is left as is
        /// until the next enabled ConfigureAlignment resets it.
        /// </summary>
        private void DisableAlignment()
        {
            m_AlignmentEnabled = false;
            m_Alignment[0].Visible = false;
            m_Alignment[1].Visible = false;
        }

        /// <summary>
        /// Shows a 2-unit-thick line spanning the whole canvas: vertical at pDst.X when y is false,
        /// horizontal at pDst.Y when y is true.
        /// </summary>
        private void SetAlignmentRectangle(RectangleObject r, bool y, GraphicsVector2 pSrc, GraphicsVector2 pDst)
        {
            GraphicsVector location = GraphicsVector.Zero;
            GraphicsVector dimensions = GraphicsVector.Zero;
            if (!y)
            {
                location.X = pDst.X;
                location.Y = 0f;
                dimensions.Y = m_Composition.Height;
                dimensions.X = 2f;
            }
            else
            {
                location.Y = pDst.Y;
                location.X = 0f;
                dimensions.X = m_Composition.Width;
                dimensions.Y = 2f;
            }

            r.Location = location;
            r.Dimensions = dimensions;
            r.Visible = true;
        }

        /// <summary>
        /// The adjustment takes X from the X match and Y from the Y match. Consecutive enabled
        /// calls accumulate it, and the first call after a disable restarts the sum. Once either
        /// axis of the sum exceeds 5, the lines are hidden and the negated sum is applied to
        /// release the snap. Example: a sum of (3, 0) plus (3, 0) is (6, 0), so AlignmentAdjust
        /// receives (-6, 0).
        /// </summary>
        public void ConfigureAlignment(bool enabled, GraphicsAlignmentMode m, GraphicsAlignSet matchX, GraphicsAlignSet matchY)
        {
            if (enabled)
            {
                GraphicsVector2 adjustment = new GraphicsVector2(matchX.Adjustment.X, matchY.Adjustment.Y);
                if (m_AlignmentEnabled)
                {
                    m_AlignmentTotalAdjustment = m_AlignmentTotalAdjustment + adjustment;
                    if (Math.Abs(m_AlignmentTotalAdjustment.X) > 5f || Math.Abs(m_AlignmentTotalAdjustment.Y) > 5f)
                    {
                        DisableAlignment();
                        AlignmentAdjust(new GraphicsVector2(0f - m_AlignmentTotalAdjustment.X, 0f - m_AlignmentTotalAdjustment.Y), m);
                        return;
                    }
                }
                else
                {
                    m_AlignmentTotalAdjustment = adjustment;
                }

                DisableAlignment();
                // Each guide line is shown only when its axis actually has a match.
                if (matchX != GraphicsAlignSet.Zero)
                {
                    SetAlignmentRectangle(m_Alignment[0], y: false, matchX.Src, matchX.Dst);
                }

                if (matchY != GraphicsAlignSet.Zero)
                {
                    SetAlignmentRectangle(m_Alignment[1], y: true, matchY.Src, matchY.Dst);
                }

                m_AlignmentEnabled = true;
                AlignmentAdjust(adjustment, m);
            }
            else
            {
                DisableAlignment();
            }
        }

        /// <summary>
        /// Applies an adjustment to the edges named by the mode and leaves the opposite edges
        /// fixed. Example: LeftSize with X = 4 on bounds X = 100, Width = 200 gives X = 104, Width
        /// = 196, keeping the right edge at 300. Location mode moves the whole object instead, and
        /// any unlisted mode, including None, does nothing.
        /// </summary>
        private void AlignmentAdjust(GraphicsVector2 adjustment, GraphicsAlignmentMode m)
        {
            switch (m)
            {
                case GraphicsAlignmentMode.Location:
                    {
                        GraphicsVector location = m_Object.Location;
                        location.X += adjustment.X;
                        location.Y += adjustment.Y;
                        m_Object.SetEditLocation(location);
                        break;
                    }
                case GraphicsAlignmentMode.RightSize:
                    {
                        GraphicsCubeF editBounds = m_Object.GetEditBounds();
                        editBounds.Width += adjustment.X;
                        m_Object.SetEditBounds(editBounds);
                        break;
                    }
                case GraphicsAlignmentMode.BottomSize:
                    {
                        GraphicsCubeF editBounds = m_Object.GetEditBounds();
                        editBounds.Height += adjustment.Y;
                        m_Object.SetEditBounds(editBounds);
                        break;
                    }
                case GraphicsAlignmentMode.LeftSize:
                    {
                        GraphicsCubeF editBounds = m_Object.GetEditBounds();
                        editBounds.X += adjustment.X;
                        editBounds.Width -= adjustment.X;
                        m_Object.SetEditBounds(editBounds);
                        break;
                    }
                case GraphicsAlignmentMode.TopSize:
                    {
                        GraphicsCubeF editBounds = m_Object.GetEditBounds();
                        editBounds.Y += adjustment.Y;
                        editBounds.Height -= adjustment.Y;
                        m_Object.SetEditBounds(editBounds);
                        break;
                    }
                case GraphicsAlignmentMode.TopLeftSize:
                    {
                        GraphicsCubeF editBounds = m_Object.GetEditBounds();
                        editBounds.Y += adjustment.Y;
                        editBounds.Height -= adjustment.Y;
                        editBounds.X += adjustment.X;
                        editBounds.Width -= adjustment.X;
                        m_Object.SetEditBounds(editBounds);
                        break;
                    }
                case GraphicsAlignmentMode.BottomLeftSize:
                    {
                        GraphicsCubeF editBounds = m_Object.GetEditBounds();
                        editBounds.Height += adjustment.Y;
                        editBounds.X += adjustment.X;
                        editBounds.Width -= adjustment.X;
                        m_Object.SetEditBounds(editBounds);
                        break;
                    }
                case GraphicsAlignmentMode.TopRightSize:
                    {
                        GraphicsCubeF editBounds = m_Object.GetEditBounds();
                        editBounds.Y += adjustment.Y;
                        editBounds.Height -= adjustment.Y;
                        editBounds.Width += adjustment.X;
                        m_Object.SetEditBounds(editBounds);
                        break;
                    }
                case GraphicsAlignmentMode.BottomRightSize:
                    {
                        GraphicsCubeF editBounds = m_Object.GetEditBounds();
                        editBounds.Height += adjustment.Y;
                        editBounds.Width += adjustment.X;
                        m_Object.SetEditBounds(editBounds);
                        break;
                    }
            }
        }

        /// <summary>
        /// Pairs a notch rectangle with its fixed index from 0 to 7 and the resize cursor that
        /// Compose assigns.
        /// </summary>
        private class EditNotch
        {
            public GraphicsObject Rectangle;

            public GraphicsCursor Cursor;

            public int Index;

            public EditNotch(int i)
            {
                Index = i;
            }
        }
    }
}

/*
 * A WinForms panel that lays out cells addressed by 1-based (column, row) points, paints them, and
 * turns mouse press, drag and release into selection events. CreateGrid derives Columns and Rows
 * and calls Create, which builds pixel rectangles in two dictionaries: visibleElements holds the
 * given cells plus, with InteractiveBorder, row headers at column 0 and column headers at row 0;
 * placeHolderElements holds transparent fillers for every cell missing from the bounding grid. Set
 * InteractiveBorder, InteractiveBorderGap and AutoSizeElements before CreateGrid, because Create
 * reads them. Mouse handlers hit-test both dictionaries, and OnMouseUp reports the cells under the
 * drag rectangle's corners through EvtSelect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.InstrumentBase
{
    public class SelectionGrid : Panel
    {
        /// <summary>
        /// Selects the drawing branch in OnPaint: Rectangles fills each cell shrunk by 2 pixels,
        /// Circles fills an ellipse, and GridLines draws ruled lines and then fills the whole cell.
        /// </summary>
        public enum enStyle
        {
            Circles,
            Rectangles,
            GridLines
        }

        /// <summary>
        /// Tag stored in each Element and passed out with the mouse events. RowElement cells have
        /// column 0 and ColumnElement cells have row 0; Undefined appears only on a freshly
        /// constructed Element.
        /// </summary>
        public enum enType
        {
            Undefined,
            GridElement,
            RowElement,
            ColumnElement
        }

        /// <summary>
        /// OnPaint draws nothing at all while this is false, including the drag rectangle; the
        /// constructor leaves it at its default of false.
        /// </summary>
        public bool GridVisible { get; set; }
        /// <summary>
        /// When true, Create and OnSizeChanged make cells square, with a side of the smaller of
        /// Width/Columns and Height/Rows in integer division.
        /// </summary>
        public bool AutoSizeElements { get; set; }
        /// <summary>
        /// Set from the largest coordinates seen by CreateGrid. The constructor's 32 x 32 has no
        /// elements behind it until CreateGrid runs.
        /// </summary>
        public int Columns { get; private set; }
        public int Rows { get; private set; }
        public Size ElementSize { get; private set; }
        public enStyle Style { get; private set; }
        public Color UnselectedElementColor { get; set; }
        /// <summary>
        /// Keyed by (column, row). Only these are painted, recolored by SetElement, SetElements and
        /// ClearElements, and reported by EvtMouseEnterGridElement.
        /// </summary>
        private Dictionary<Point, Element> visibleElements = new Dictionary<Point, Element>();
        /// <summary>
        /// Never painted. They exist only so hit-testing and selection also work over gaps in a
        /// sparse grid.
        /// </summary>
        private Dictionary<Point, Element> placeHolderElements = new Dictionary<Point, Element>();
        public Color DragRectangleColor { get; set; }
        public Pen DragRectangleFrame { get; set; }
        /// <summary>
        /// One cell or header: its fill color, its pixel rectangle in client coordinates, and its
        /// kind.
        /// </summary>
        private class Element
        {
            public Color Color { get; set; }
            public Rectangle Rectangle { get; set; }
            public enType Type { get; set; }

            public Element()
            {
                Color = Color.Black;
                Rectangle = new Rectangle();
                Type = enType.Undefined;
            }

            public bool Contains(Point pixel)
            {
                return Rectangle.Contains(pixel);
            }
        }
        public bool GridBorder { get; set; }
        public Color LineColor { get; set; }
        public int LineWidth { get; set; }
        public bool EnableSelection { get; set; }
        public bool InteractiveBorder { get; set; }     // with the InteractiveBorder now measurements are shifted by 1 Pixel to the right and bottom
        public int InteractiveBorderGap { get; set; }   // separation distance of grid border and grid area
        private Element mouseDownElement = new Element();

        /// <summary>
        /// Position is the element's grid key, not a pixel location; for a header it has a 0
        /// coordinate.
        /// </summary>
        public class MousePositionEventArgs : EventArgs
        {
            public enType Type { get; private set; }
            public Point Position { get; private set; }

            public MousePositionEventArgs(enType type, Point position)
            {
                Type = type;
                Position = position;
            }
        }

        /// <summary>
        /// Raised on every mouse move over a visible element, not only when the pointer first
        /// enters it.
        /// </summary>
        public event Action<MousePositionEventArgs> EvtMouseEnterGridElement;
        public event Action<EventArgs> EvtMouseLeaveGridElement;
        public event Action EvtSelectionMouseDown;

        /// <summary>
        /// Left/Top is the grid key under the drag rectangle's top-left corner and Right/Bottom the
        /// key under its bottom-right corner, for a plain click both are the clicked cell; a corner
        /// over no element gives 0 for that pair.
        /// </summary>
        public class SelectEventArgs : EventArgs
        {
            public enType Type { get; private set; }
            public int Left { get; private set; }
            public int Top { get; private set; }
            public int Right { get; private set; }
            public int Bottom { get; private set; }

            public SelectEventArgs(enType type, Point leftTop, Point rightBottom)
            {
                Type = type;
                this.Left = leftTop.X;
                this.Top = leftTop.Y;
                this.Right = rightBottom.X;
                this.Bottom = rightBottom.Y;
            }

            public SelectEventArgs(enType type, int left, int top, int right, int bottom)
            {
                Type = type;
                this.Left = left;
                this.Top = top;
                this.Right = right;
                this.Bottom = bottom;
            }
        }
    
        public event Action<SelectEventArgs> EvtSelect;

        /// <summary>
        /// Double buffering keeps the repeated Invalidate calls during a drag from flickering.
        /// </summary>
        public SelectionGrid() : base()
        {
            DoubleBuffered = true;
            EnableSelection = false;    // default: no selection
            InteractiveBorder = false;  // default: no interactive border
            Style = enStyle.Rectangles;
            Columns = 32;   // playout setup
            Rows = 32;      // playout setup
            ElementSize = new Size(10, 10);
            GridBorder = false;
            LineColor = Color.Black;
            LineWidth = 1;
            // drag rectangle
            DragRectangleFrame = new Pen(Color.Black, 0.0f);
            DragRectangleFrame.DashStyle = DashStyle.Solid;
        }

        /// <summary>
        /// Builds the full rectangle of keys in column-major order. For example, 3 columns and 2
        /// rows give (1,1), (1,2), (2,1) … (3,2). Zero columns or rows give an empty list, and
        /// Create then just clears the grid.
        /// </summary>
        public void CreateGrid(int columns, int rows, Size elementSize, enStyle style)
        {
            List<Point> gridElements = new List<Point>();
            for (int column = 1; column <= columns; column++)
            {
                for (int row = 1; row <= rows; row++)
                {
                    gridElements.Add(new Point(column, row));
                }
            }

            CreateGrid(gridElements, elementSize, style);
        }

        /// <summary>
        /// Columns and Rows become the largest X and Y, not the number of points. For example,
        /// points (2,5) and (4,1) give Columns 4 and Rows 5, and Create turns the 18 missing cells
        /// into placeholders. A repeated point makes Create's Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public void CreateGrid(List<Point> gridElements, Size elementSize, enStyle style)
        {
            int maxX = 0;
            int maxY = 0;
            foreach (Point gridPoint in gridElements)
            {
                if (gridPoint.X > maxX)
                    maxX = gridPoint.X;
                if (gridPoint.Y > maxY)
                    maxY = gridPoint.Y;
            }

            Columns = maxX;
            Rows = maxY;

            ElementSize = elementSize;
            Style = style;

            // Columns, Rows, ElementSize and Style are assigned first because Create computes
            // every rectangle from them.
            Create(gridElements);
        }

        /// <summary>
        /// Leaves Columns, Rows and ElementSize unchanged; with both dictionaries empty, later
        /// mouse events and paints find no elements.
        /// </summary>
        public void ClearGrid()
        {
            visibleElements.Clear();
            placeHolderElements.Clear();
        }

        /// <summary>
        /// Keys missing from visibleElements, placeholder keys included, are ignored without a
        /// repaint.
        /// </summary>
        public void SetElement(Point elementID, Color color)
        {
            if (visibleElements.ContainsKey(elementID))
            {
                visibleElements[elementID].Color = color;
                Invalidate();
            }
        }

        /// <summary>
        /// Recolors the whole batch and then repaints once; unknown keys are skipped.
        /// </summary>
        public void SetElements(Dictionary<Point, Color> elementInfo)
        {
            foreach (Point elementID in elementInfo.Keys)
            {
                if (visibleElements.ContainsKey(elementID))
                {
                    visibleElements[elementID].Color = elementInfo[elementID];
                }
            }

            Invalidate();
        }

        /// <summary>
        /// Also resets header elements to UnselectedElementColor, since they live in the same
        /// dictionary.
        /// </summary>
        public void ClearElements()
        {
            foreach (Point elementID in visibleElements.Keys)
            {
                visibleElements[elementID].Color = UnselectedElementColor;
            }

            Invalidate();
        }

        /// <summary>
        /// Only recomputes square cells, placed as Create places them. An empty grid (Columns or
        /// Rows at 0) is left as it is.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            // Integer division picks the smaller fit. For example, a 320 x 200 panel with 32 x 32
            // cells gives Min(10, 6) = 6.
            if (AutoSizeElements && Columns > 0 && Rows > 0)
            {
                int size = Math.Min(Width / Columns, Height / Rows);

                ElementSize = new Size(size, size);

                // Placeholders are moved too, so hit-testing over gaps stays aligned with the
                // painted cells.
                foreach (KeyValuePair<Point, Element> element in visibleElements.Concat(placeHolderElements))
                {
                    // Without a border, cell (3,2) at size 6 gets left 1 + 2*6 = 13 and top 1 +
                    // 1*6 = 7.
                    int left = 1 + (element.Key.X-1) * ElementSize.Width;
                    int top = 1 + (element.Key.Y-1) * ElementSize.Height;
                    if (InteractiveBorder)
                    {
                        // As in Create: headers (index 0) lie at the edge without the 1-pixel
                        // offset, and everything else is one cell plus the gap further on.
                        left = element.Key.X == 0 ? 0 : (element.Key.Y == 0 ? 0 : 1) + InteractiveBorderGap + element.Key.X * ElementSize.Width;
                        // With gap 4 and size 6, header (0,2) gets left 0 and top 4 + 12 = 16, and
                        // cell (3,2) gets left 1 + 4 + 18 = 23 and top 17.
                        top = element.Key.Y == 0 ? 0 : (element.Key.X == 0 ? 0 : 1) + InteractiveBorderGap + element.Key.Y * ElementSize.Height;
                    }
                    element.Value.Rectangle = new Rectangle(left, top, ElementSize.Width, ElementSize.Height);
                }

                Invalidate();
            }
            
            // The base call comes after the rectangles are updated, so handlers of the Resize and
            // SizeChanged events already see the new layout.
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Rebuilds every element from scratch. Width and Height are assigned while both
        /// dictionaries are still empty, so the OnSizeChanged this triggers has nothing to move,
        /// and the rectangles are built only afterwards.
        /// </summary>
        private void Create(List<Point> gridElements)
        {
            visibleElements.Clear();
            placeHolderElements.Clear();

            if (gridElements.Count == 0)
            {
                return;
            }

            // Uses the panel's current size before the panel is resized below to fit the grid
            // exactly.
            if (AutoSizeElements)
            {
                int size = Math.Min(Width / Columns, Height / Rows);
                ElementSize = new Size(size, size);
            }    
            // For example, 32 columns of 10 pixels give Width 320.
            Width = (Columns * ElementSize.Width);
            Height = (Rows * ElementSize.Height);

            if (InteractiveBorder)
            {
                // Adds one cell width for the header column, the gap and one pixel. For example,
                // 32 columns, size 10 and gap 5 give 1 + 5 + 330 = 336.
                Width = 1 + InteractiveBorderGap + (Columns+1) * ElementSize.Width;
                Height = 1 + InteractiveBorderGap + (Rows+1) * ElementSize.Height;
                Element element = new Element();


                int left = 1;
                int top = 1;

                // left interactive elements
                for (int row = 1; row <= Rows; row++)
                {
                    element = new Element();
                    element.Type = enType.RowElement;
                    element.Color = this.UnselectedElementColor;

                    left = 0;
                    top = InteractiveBorderGap + row * ElementSize.Height;

                    element.Rectangle = new Rectangle(left, top, ElementSize.Width, ElementSize.Height);
                    visibleElements.Add(new Point(0, row), element);
                }

                // top interactive elements
                for (int column = 1; column <= Columns; column++)
                {            
                    element = new Element();
                    element.Type = enType.ColumnElement;
                    element.Color = this.UnselectedElementColor;

                    left = InteractiveBorderGap + column * ElementSize.Width;
                    top = 0;

                    element.Rectangle = new Rectangle(left, top, ElementSize.Width, ElementSize.Height);
                    visibleElements.Add(new Point(column, 0), element);
                }
            }

            // grid elements
            foreach (Point gridPoint in gridElements)
            {
                Element element = new Element();
                element.Type = enType.GridElement;
                element.Color = this.UnselectedElementColor;

                int left = 0;
                int top = 0;

                if (InteractiveBorder)
                {
                    left = 1 + InteractiveBorderGap + gridPoint.X * ElementSize.Width;
                    top = 1 + InteractiveBorderGap + gridPoint.Y * ElementSize.Height;
                }
                else
                {
                    left = 1 + (gridPoint.X - 1) * ElementSize.Width;
                    top = 1 + (gridPoint.Y - 1) * ElementSize.Height;
                }

                element.Rectangle = new Rectangle(left, top, ElementSize.Width, ElementSize.Height);
                visibleElements.Add(new Point(gridPoint.X, gridPoint.Y), element);
            }

            // fill add placeholder elements
            for (int row = 1; row <= this.Rows; row++)
            {
                for (int column = 1; column <= this.Columns; column++)
                {
                    Point gridPoint = new Point(column, row);
                    if (!visibleElements.ContainsKey(gridPoint))
                    {
                        Element element = new Element();
                        element.Type = enType.GridElement;
                        element.Color = Color.Transparent;

                        int left = 0;
                        int top = 0;

                        if (InteractiveBorder)
                        {
                            left = 1 + InteractiveBorderGap + (column) * ElementSize.Width;
                            top = 1 + InteractiveBorderGap + (row) * ElementSize.Height;
                        }
                        else
                        {
                            left = 1 + (column - 1) * ElementSize.Width;
                            top = 1 + (row - 1) * ElementSize.Height;
                        }

                        element.Rectangle = new Rectangle(left, top, ElementSize.Width, ElementSize.Height);
                        placeHolderElements.Add(gridPoint, element);
                    }
                }
            }
        }

        /// <summary>
        /// True over a real cell, a header or a placeholder.
        /// </summary>
        private bool IsOverElement(Point pixel)
        {
            if (IsOverVisibleElement(pixel) || IsOverPlaceHolderElement(pixel))  // location is over grid element or placeholder
            {
                return true;
            }

            return false;
        }

        private bool IsOverVisibleElement(Point pixel)
        {
            foreach (Point ID in visibleElements.Keys)
            {
                if (visibleElements[ID].Contains(pixel))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsOverPlaceHolderElement(Point pixel)
        {
            foreach (Point ID in placeHolderElements.Keys)
            {
                if (placeHolderElements[ID].Contains(pixel))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Visible elements are searched before placeholders, each in a linear scan.
        /// Rectangle.Contains counts the left and top edges but not the right and bottom ones, so a
        /// shared edge belongs to the next cell; (-1,-1) means no element is under the pixel.
        /// </summary>
        private Point GetElementID(Point pixel)
        {
            Point ID = new Point(-1, -1);

            foreach (Point element in visibleElements.Keys)
            {
                if (visibleElements[element].Contains(pixel))
                {
                    ID = element;
                    return ID;
                }
            }

            foreach (Point element in placeHolderElements.Keys)
            {
                if (placeHolderElements[element].Contains(pixel))
                {
                    ID = element;
                    return ID;
                }
            }

            return ID;
        }

        private bool mouseOverElement = false;
        /// <summary>
        /// The key is looked up once and is used only after IsOverVisibleElement succeeds, so
        /// (-1,-1) is never used as an index. The drag rectangle is updated only while the pointer
        /// is over some element, so outside the cells it keeps its last size.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            Point position = GetElementID(e.Location);

            if (IsOverElement(e.Location))  // grid element or placeholder
            {
                mouseOverElement = true;
                if(IsOverVisibleElement(e.Location))
                {
                    if(EvtMouseEnterGridElement != null)
                    {
                        EvtMouseEnterGridElement(new MousePositionEventArgs(visibleElements[position].Type, position));
                    }
                }

                if (EnableSelection && mouseDown)   // if selection is enabled and selection is in progess then paint selection drag rectangle
                {
                    mouseDragElements = true;

                    // The rectangle is normalized so that Width and Height stay positive. For
                    // example, a press at (50,40) and a move to (30,60) give X 30, Width 20, Y 40,
                    // Height 20.
                    if (mouseDownLocation.X < e.X)
                    {
                        dragRectangle.X = mouseDownLocation.X;
                        dragRectangle.Width = e.X - mouseDownLocation.X;
                    }
                    else
                    {
                        dragRectangle.X = e.X;
                        dragRectangle.Width = mouseDownLocation.X - e.X;
                    }

                    if (mouseDownLocation.Y < e.Y)
                    {
                        dragRectangle.Y = mouseDownLocation.Y;
                        dragRectangle.Height = e.Y - mouseDownLocation.Y;
                    }
                    else
                    {
                        dragRectangle.Y = e.Y;
                        dragRectangle.Height = mouseDownLocation.Y - e.Y;
                    }

                    Invalidate();
                } 
            }

            // Raised on each move over a placeholder or empty space once mouseOverElement has been
            // set; this method never clears the flag.
            if(!IsOverVisibleElement(e.Location))
            {
                if(mouseOverElement)
                {
                    if(EvtMouseLeaveGridElement != null)
                    {
                        EvtMouseLeaveGridElement(new EventArgs());
                    }
                }
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            if (mouseOverElement)
            {
                if (EvtMouseLeaveGridElement != null)
                {
                    EvtMouseLeaveGridElement(new EventArgs());
                    mouseOverElement = false;
                }
            }
        }

        /// <summary>
        /// Drag state: mouseDown lasts from press to release, mouseDragElements turns true on the
        /// first move over an element while pressed, and dragRectangle is in client pixels.
        /// </summary>
        private bool mouseDown = false;
        private bool mouseDragElements = false;
        private Point mouseDownLocation;
        private Rectangle dragRectangle;
        /// <summary>
        /// Does nothing unless EnableSelection is true, and reacts to any mouse button. The pressed
        /// element is looked up among visible elements first, then among placeholders.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (EnableSelection)
            {
                mouseDown = true;

                mouseDownLocation = e.Location;

                Point mousePosition = new Point(e.X, e.Y);

                Point selectionID = GetElementID(mousePosition);
                if (IsOverVisibleElement(mousePosition))
                {
                    mouseDownElement = visibleElements[selectionID];
                }
                else if (IsOverPlaceHolderElement(mousePosition))
                {
                    mouseDownElement = placeHolderElements[selectionID];
                }

                if (this.EvtSelectionMouseDown != null)
                {
                    this.EvtSelectionMouseDown();
                }
            }
        }

        /// <summary>
        /// Rectangle.Right and Bottom are X+Width and Y+Height. For example, with size 10 and no
        /// border, a drag over X 5 with Width 20 ends at pixel 25, inside cell 3. A corner over no
        /// element leaves its point at (0,0), and without an element at (0,0) no EvtSelect is
        /// raised.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (EnableSelection)
            {
                Point selectionPoint0 = new Point();
                Point selectionPoint1 = new Point();

                // drag rectangle => more elements have been marked with the mouse
                if (mouseDragElements)
                {
                    if(IsOverElement(new Point(dragRectangle.Left, dragRectangle.Top)))
                    {
                        selectionPoint0 = GetElementID(new Point(dragRectangle.Left, dragRectangle.Top));
                    }
                    if(IsOverElement(new Point(dragRectangle.Right, dragRectangle.Bottom)))
                    {
                        selectionPoint1 = GetElementID(new Point(dragRectangle.Right, dragRectangle.Bottom));
                    }
                }
                else if (IsOverElement(new Point(e.X, e.Y)))
                {
                    selectionPoint0 = GetElementID(new Point(e.X, e.Y));
                    selectionPoint1 = GetElementID(new Point(e.X, e.Y));
                }

                // The reported Type is the one at the top-left corner, even if the bottom-right
                // corner lies on a different kind of element.
                if (this.EvtSelect != null)
                {
                    if (visibleElements.ContainsKey(selectionPoint0))
                    {
                        this.EvtSelect(new SelectEventArgs(visibleElements[selectionPoint0].Type, selectionPoint0, selectionPoint1));
                    }
                    else if (placeHolderElements.ContainsKey(selectionPoint0))
                    {
                        this.EvtSelect(new SelectEventArgs(placeHolderElements[selectionPoint0].Type, selectionPoint0, selectionPoint1));
                    }
                }

                // Cleared even when no event was raised; the repaint then leaves out the drag
                // rectangle, because mouseDragElements is false.
                mouseDown = false;
                mouseDragElements = false;
                mouseDownElement = new Element();

                Invalidate();
            }
        }

        /// <summary>
        /// Paint order: header outlines, then cells in the chosen style, then the drag rectangle on
        /// top of them.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (GridVisible)
            {
                Pen gridPen = new Pen(LineColor, LineWidth);

                Graphics gfxGrid = e.Graphics;

                // draw interactive border
                if (InteractiveBorder)
                {
                    // Headers are drawn only as outlines; their Color is stored but not filled
                    // here.
                    foreach (KeyValuePair<Point, Element> element in visibleElements)
                    {
                        if (element.Value.Type == enType.RowElement)
                        {
                            gfxGrid.DrawRectangle(gridPen, element.Value.Rectangle);
                        }

                        if (element.Value.Type == enType.ColumnElement)
                        {
                            gfxGrid.DrawRectangle(gridPen, element.Value.Rectangle);
                        }
                    }
                }

                // Placeholders are never drawn, so gaps in a sparse grid show the panel
                // background.
                if (Style == enStyle.Rectangles)
                {
                    foreach (KeyValuePair<Point, Element> element in visibleElements)
                    {
                        if (element.Value.Type == enType.GridElement)
                        {
                            // The fill is 2 pixels narrower and shorter than the cell, which
                            // leaves visible gaps between neighbors; GridBorder outlines the full
                            // rectangle.
                            Rectangle gridElement = new Rectangle(element.Value.Rectangle.X, element.Value.Rectangle.Y,
                                element.Value.Rectangle.Width - 2, element.Value.Rectangle.Height - 2);
                            gfxGrid.FillRectangle(new SolidBrush(element.Value.Color), gridElement);
                            if (GridBorder)
                            {
                                gfxGrid.DrawRectangle(gridPen, element.Value.Rectangle);
                            }
                        }
                    }
                }
                else if (Style == enStyle.GridLines)
                {
                    // draw border
                    if (InteractiveBorder)
                    {
                        // With size 10 and gap 5, lines start at 15, one pixel before Create's
                        // cell (1,1) at 16. The loops draw Rows + 2 horizontal and Columns + 2
                        // vertical lines.
                        int leftTopX = ElementSize.Width + InteractiveBorderGap;
                        int leftTopY = ElementSize.Height + InteractiveBorderGap;
                        int rightBottomX = leftTopX + (ElementSize.Width * (Columns + 1));
                        int rightBottomY = leftTopY + (ElementSize.Height * (Rows + 1));

                        // grid border horizontal lines
                        for (int row = 0; row <= Rows + 1; row++)
                        {
                            gfxGrid.DrawLine(gridPen, leftTopX, leftTopY + row * ElementSize.Height, rightBottomX, leftTopY + row * ElementSize.Height);
                        }

                        // grid border vertical lines
                        for (int column = 0; column <= Columns + 1; column++)
                        {
                            gfxGrid.DrawLine(gridPen, leftTopX + (column * ElementSize.Width), leftTopY, leftTopX + (column * ElementSize.Width), rightBottomY);
                        }
                    }
                    else
                    {
                        // grid lines horiznotal
                        for (int row = 1; row <= Rows; row++)
                        {
                            // Lines fall on multiples of the cell size; cells are filled after
                            // them, so opaque cell colors cover the lines along their own edges.
                            gfxGrid.DrawLine(gridPen, 0, row * ElementSize.Height, Width, row * ElementSize.Height);
                        }

                        // grid lines vertical
                        for (int column = 1; column <= Columns; column++)
                        {
                            gfxGrid.DrawLine(gridPen, column * ElementSize.Width, 0, column * ElementSize.Width, Height);
                        }

                        // grid border
                        gfxGrid.DrawRectangle(gridPen, 0, 0, Width-1, Height-1);
                    }

                    // draw already selected grid fields
                    foreach (KeyValuePair<Point, Element> element in visibleElements)
                    {
                        // Here the whole cell rectangle is filled, unlike the 2-pixel inset of the
                        // Rectangles style.
                        if (element.Value.Type == enType.GridElement)
                        {
                            gfxGrid.FillRectangle(new SolidBrush(element.Value.Color), element.Value.Rectangle);
                        }
                    }
                }
                else if (Style == enStyle.Circles)
                {
                    foreach (KeyValuePair<Point, Element> element in visibleElements)
                    {
                        if (element.Value.Type == enType.GridElement)
                        {
                            // The ellipse is 1 pixel smaller than the cell, so neighboring circles
                            // do not touch.
                            Rectangle gridElement = new Rectangle(element.Value.Rectangle.X, element.Value.Rectangle.Y,
                                element.Value.Rectangle.Width - 1, element.Value.Rectangle.Height - 1);
                            SolidBrush brush = new SolidBrush(element.Value.Color);
                            gfxGrid.FillEllipse(brush, gridElement);
                            if (GridBorder)
                            {
                                gfxGrid.DrawEllipse(gridPen, gridElement);
                            }
                        }
                    }
                }

                if (mouseDragElements)
                {
                    // The frame is drawn first and then filled with DragRectangleColor, so the
                    // fill's alpha decides how much of the cells underneath stays visible.
                    gfxGrid.DrawRectangle(DragRectangleFrame, dragRectangle);
                    gfxGrid.FillRectangle(new SolidBrush(DragRectangleColor), dragRectangle);
                }
            }
        }
    }
}

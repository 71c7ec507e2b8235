/*
 * Lets a user move and resize an element on a canvas with the mouse, through nine handles placed
 * around the element's painted rectangle. Paint rebuilds the handle squares and their larger hit
 * areas from the element's PaintR, draws them with a blue outline, and labels the width and
 * height. StartShowSizeChanger hit-tests the press against the hit areas built by the last Paint
 * and records the starting work rectangle and mouse point. OnMouseMove then recomputes the
 * element's WorkR from that start snapshot, so Paint must have run for the element before a drag
 * starts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Library.Extension;
using Library.Helper;

namespace BRALADEX {
public class SizeChanger
{
	/// <summary>
	/// Handle squares in row-major order: 0 top-left, 1 top-center, 2 top-right, 3 center-left, 4
	/// center, 5 center-right, 6 bottom-left, 7 bottom-center, 8 bottom-right.
	/// </summary>
	public Rectangle[] Squars=new Rectangle[9];
	/// <summary>
	/// Hit areas with the same indexes as Squars, 30x30 instead of 10x10, so a handle can be
	/// grabbed a few pixels off its drawn square.
	/// </summary>
	public Rectangle[] HotSpotAreas=new Rectangle[9];

	public bool Showing;
	public Size DragLength;
	public Element e;
	private Corner dragCorner;
	/// <summary>
	/// WorkR as it was at drag start; every move is computed from it rather than from the previous
	/// move, so skipped mouse events lose nothing and rounding does not build up.
	/// </summary>
	private RectangleF lastWorkR;

	System.Drawing.Font fontText=new Font("Verdana", 9);
	System.Drawing.Pen linePen=new Pen(Color.LightGray);
	System.Drawing.Brush textBrush=Brushes.Gray;
	private Point mouseLocationOnDragStart;

	public void StartShowSizeChanger(Element e, System.Drawing.Point location) {
		this.e=e;
		Showing=true;
		DragLength=new Size();
		// A press outside every hit area and outside the body returns here before the start
		// rectangle and start point are recorded.
		var corner=this.MouseDownOnWhichLocation(location);
		if(corner==Corner.Null){
			return;
		}else{
			this.dragCorner=corner;
		}
		lastWorkR=e.WorkR;
		mouseLocationOnDragStart=location;
	}

	/// <summary>
	/// dx and dy divide the screen movement by zoom to get work units, e.g. a 20 px move at zoom 2
	/// widens a CenterRight drag by 10.
	/// </summary>
	public void OnMouseMove(System.Drawing.Point location, double zoom) {
		if(this.dragCorner==Corner.Null){
			return;
		}
		// DragLength stays in unscaled screen pixels.
		this.DragLength=new Size(location.X-mouseLocationOnDragStart.X, location.Y-mouseLocationOnDragStart.Y);

		var oldPosition=e.WorkR.Location;
		var oldSize=e.WorkR.Size;

		var dx= (float)((location.X-mouseLocationOnDragStart.X)/zoom);
		var dy=(float)((location.Y-mouseLocationOnDragStart.Y)/zoom);

		if(this.dragCorner==Corner.Center||this.dragCorner==Corner.Body){
			//dragging from the center
			e.WorkR.Location=lastWorkR.Location+new SizeF(dx, dy);
		}

		if(this.dragCorner==Corner.CenterRight){
			e.WorkR.Width=lastWorkR.Size.Width+dx;
		}

		if(this.dragCorner==Corner.BottomCenter){
			e.WorkR.Height=lastWorkR.Size.Height+dy;
		}

		// Left and top edges move the origin by dx or dy and shrink the size by the same amount,
		// so the opposite edge stays put.
		if(this.dragCorner==Corner.CenterLeft){
			e.WorkR.X=lastWorkR.Location.X+dx;
			e.WorkR.Width=lastWorkR.Size.Width+(-dx);
		}

		if(this.dragCorner==Corner.TopCenter){
			e.WorkR.Y=lastWorkR.Location.Y+dy;
			e.WorkR.Height=lastWorkR.Size.Height+(-dy);
		}

		// Corner handles take their height change from the helper using the start size and dx, so
		// for corners only horizontal mouse movement counts and dy is ignored.
		var dh=Library.Helper.BitmapHelper.GetNewHeightOnSameRatio(lastWorkR.Size, dx);
		if(this.dragCorner==Corner.BottomRight){
			//keep ratio
			e.WorkR.Size=lastWorkR.Size+new SizeF(dx, dh);

		}

		if(this.dragCorner==Corner.TopLeft){
			//keep ratio
			e.WorkR.Location=lastWorkR.Location+new SizeF(dx, dh);
			e.WorkR.Size=lastWorkR.Size-new SizeF(dx, dh);


		}

		if(this.dragCorner==Corner.BottomLeft){
			//keep ratio
			e.WorkR.Location=lastWorkR.Location+new SizeF(dx, 0);
			e.WorkR.Size=lastWorkR.Size-new SizeF(dx, dh);
		}

		if(this.dragCorner==Corner.TopRight){
			//keep ratio
			e.WorkR.Location=lastWorkR.Location+new SizeF(0, -dh);
			e.WorkR.Size=lastWorkR.Size+new SizeF(dx, dh);
		}

		// A move keeps the size, so Center and Body only need the 5 px limit.
		int minSize=10;//element on the screen should be at least 10px*10px, otherwise it could not be dragged.
		if(this.dragCorner==Corner.Center||this.dragCorner==Corner.Body){
			minSize=5;
		}
		// A too-small result is undone to the size and position from before this move, not the
		// drag start.
		if(e.WorkR.Size.Height*zoom<minSize|| e.WorkR.Width*zoom<minSize){
			e.WorkR.Size=oldSize;
			e.WorkR.Location=oldPosition;

			if(e.WorkR.Width*zoom<minSize||e.WorkR.Height*zoom<minSize){
				// Scales both sides by one factor so the smaller side reaches minSize+1 px; e.g.
				// at zoom 1 a 4x8 size with limit 10 gives r=max(11/4, 11/8)=2.75 and becomes
				// 11x22, with the location unchanged.
				float r=(float)Math.Max((minSize+1)/(e.WorkR.Width*zoom), (minSize+1)/(e.WorkR.Height*zoom));
				e.WorkR.Size=new SizeF(e.WorkR.Width*r, e.WorkR.Height*r);
			}

		}

	}

	/// <summary>
	/// Handles sit r=8 px outside each edge; e.g. PaintR (100,50,200,100) gives left 101, top 51,
	/// center (201,101), the top-left square centered at (93,43) and the bottom-right at (309,159).
	/// </summary>
	private void UpdatePaint(){
		int r=8;
		var smallSize=new Size(10, 10);
		var largeSize=new Size(30, 30);


		int left=e.PaintR.X+1;
		int top=e.PaintR.Y+1;
		int width=e.PaintR.Width;
		int height=e.PaintR.Height;

		var center=new Point(left+width/2, top+height/2);
		Squars[0]=Library.Helper.RectangleHelper.CreatRectangleCenter(left-r, top-r, smallSize);
		Squars[1]=Library.Helper.RectangleHelper.CreatRectangleCenter(center.X, top-r, smallSize);
		Squars[2]=Library.Helper.RectangleHelper.CreatRectangleCenter(left+width+r, top-r, smallSize);

		Squars[3]=Library.Helper.RectangleHelper.CreatRectangleCenter(left-r, center.Y, smallSize);
		Squars[4]=Library.Helper.RectangleHelper.CreatRectangleCenter(center.X, center.Y, smallSize);
		Squars[5]=Library.Helper.RectangleHelper.CreatRectangleCenter(left+width+r, center.Y, smallSize);
		Squars[6]=Library.Helper.RectangleHelper.CreatRectangleCenter(left-r, top+height+r, smallSize);
		Squars[7]=Library.Helper.RectangleHelper.CreatRectangleCenter(center.X, top+height+r, smallSize);
		Squars[8]=Library.Helper.RectangleHelper.CreatRectangleCenter(left+width+r, top+height+r, smallSize);

		// Each hit area is centered on its square, so on small elements neighbouring areas
		// overlap.
		HotSpotAreas[0]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[0].GetCenter(), largeSize);
		HotSpotAreas[1]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[1].GetCenter(), largeSize);
		HotSpotAreas[2]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[2].GetCenter(), largeSize);

		HotSpotAreas[3]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[3].GetCenter(), largeSize);
		HotSpotAreas[4]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[4].GetCenter(), largeSize);
		HotSpotAreas[5]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[5].GetCenter(), largeSize);
		HotSpotAreas[6]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[6].GetCenter(), largeSize);
		HotSpotAreas[7]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[7].GetCenter(), largeSize);
		HotSpotAreas[8]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[8].GetCenter(), largeSize);

		// Segments keep only corner and center handles: side squares and hit areas shrink to zero
		// size, which Rectangle.Contains never matches, so those handles are neither drawn nor
		// hit.
		if(e is ElementSegment){
			smallSize=new Size(0, 0);
			largeSize=new Size(0, 0);

			Squars[1]=Library.Helper.RectangleHelper.CreatRectangleCenter(center.X, top-r, smallSize);
			Squars[3]=Library.Helper.RectangleHelper.CreatRectangleCenter(left-r, center.Y, smallSize);
			Squars[5]=Library.Helper.RectangleHelper.CreatRectangleCenter(left+width+r, center.Y, smallSize);
			Squars[7]=Library.Helper.RectangleHelper.CreatRectangleCenter(center.X, top+height+r, smallSize);

			HotSpotAreas[1]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[1].GetCenter(), largeSize);
			HotSpotAreas[3]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[3].GetCenter(), largeSize);
			HotSpotAreas[5]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[5].GetCenter(), largeSize);
			HotSpotAreas[7]=Library.Helper.RectangleHelper.CreatRectangleCenter(Squars[7].GetCenter(), largeSize);
		}
	}
	public void Disappear() {
		this.Showing=false;
	}

	/// <summary>
	/// UpdatePaint runs first so the handles follow the element's current PaintR.
	/// </summary>
	public void Paint(System.Drawing.Graphics g) {
		this.UpdatePaint();
		g.FillRectangles(Brushes.Gray, Squars);
		g.DrawRectangle(Pens.Blue, e.PaintR.X-1, e.PaintR.Y-1, e.PaintR.Width+1, e.PaintR.Height+1);

		this.DrawSizerDisplay(g, e);
	}

	void DrawSizerDisplay(Graphics g, Element e){
		var w=Tool.GetPreferLengthString(e.WorkR.Width);
		var h=Tool.GetPreferLengthString(e.WorkR.Height);
		var wSize=g.MeasureString(w, this.fontText);
		var hSize=g.MeasureString(h, this.fontText);
		// The width scale is drawn only if its text plus a 10 px gap fits inside the painted
		// width: end ticks from 40 to 20 px above the element and two lines at 30 px that stop
		// short of the text.
		if(wSize.Width+10<e.PaintR.Width){
			//show in top
			var A1=new PointF(e.PaintR.X, e.PaintR.Y-40);
			var A2=new PointF(e.PaintR.X, e.PaintR.Y-30);
			var A3=new PointF(e.PaintR.X, e.PaintR.Y-20);

			var B1=new PointF(e.PaintR.Right, e.PaintR.Y-40);
			var B2=new PointF(e.PaintR.Right, e.PaintR.Y-30);
			var B3=new PointF(e.PaintR.Right, e.PaintR.Y-20);

			var A21=new PointF(A2.X+(e.PaintR.Width-wSize.Width-10)/2, A2.Y);
			var B21=new PointF(B2.X-(e.PaintR.Width-wSize.Width-10)/2, B2.Y);

			g.DrawLine(this.linePen, A1, A3);
			g.DrawLine(this.linePen, B1, B3);

			g.DrawLine(this.linePen, A2, A21);
			g.DrawLine(this.linePen, B2, B21);

			g.DrawCenterString(w, this.fontText, this.textBrush, (A21.X+B21.X)/2, A21.Y);
		}


		if(hSize.Width+10<e.PaintR.Height){
			var state=g.Save();
			// After a 270 degree rotation a point (x', y') lands at (y', -x') on screen, so (-Y,
			// Left-40) puts the height scale 20 to 40 px left of the element with text reading
			// bottom to top; Save and Restore undo the rotation.
			g.RotateTransform(270);
			var A1=new PointF(-e.PaintR.Y, e.PaintR.Left-40);
			var A2=new PointF(-e.PaintR.Y, e.PaintR.Left-30);
			var A3=new PointF(-e.PaintR.Y, e.PaintR.Left-20);

			var B1=new PointF(-e.PaintR.Bottom, e.PaintR.Left-40);
			var B2=new PointF(-e.PaintR.Bottom, e.PaintR.Left-30);
			var B3=new PointF(-e.PaintR.Bottom, e.PaintR.Left-20);


			var A21=new PointF(A2.X-(e.PaintR.Height-hSize.Width-10)/2, A2.Y);
			var B21=new PointF(B2.X+(e.PaintR.Height-hSize.Width-10)/2, B2.Y);

			g.DrawLine(this.linePen, A1, A3);
			g.DrawLine(this.linePen, B1, B3);

			g.DrawLine(this.linePen, A2, A21);
			g.DrawLine(this.linePen, B2, B21);

			g.DrawCenterString(h, this.fontText, this.textBrush, (A21.X+B21.X)/2, A21.Y);
			g.Restore(state);
		}
	}
	public Corner MouseDownOnWhichLocation(Point p) {
		// Center is tested first, so it wins where its area overlaps corner or side areas on small
		// elements; a press inside PaintR but on no handle counts as Body.
		if(this.HotSpotAreas[4].Contains(p)){
			return Corner.Center;
		}
		if(this.HotSpotAreas[0].Contains(p)){
			return Corner.TopLeft;
		}
		if(this.HotSpotAreas[1].Contains(p)){
			return Corner.TopCenter;
		}
		if(this.HotSpotAreas[2].Contains(p)){
			return Corner.TopRight;
		}

		if(this.HotSpotAreas[3].Contains(p)){
			return Corner.CenterLeft;
		}
		if(this.HotSpotAreas[5].Contains(p)){
			return Corner.CenterRight;
		}

		if(this.HotSpotAreas[6].Contains(p)){
			return Corner.BottomLeft;
		}
		if(this.HotSpotAreas[7].Contains(p)){
			return Corner.BottomCenter;
		}
		if(this.HotSpotAreas[8].Contains(p)){
			return Corner.BottomRight;
		}
		if(e.PaintR.Contains(p)){
			return Corner.Body;
		}

		return Corner.Null;
	}

	/// <summary>
	/// Tests the hit areas in the same order as MouseDownOnWhichLocation so the cursor matches the
	/// drag that a press would start; the body itself gets the default cursor.
	/// </summary>
	public Cursor WhichCursorShouldMouseBe(Point p) {
		if(this.HotSpotAreas[4].Contains(p)){
			return Cursors.SizeAll;
		}
		if(this.HotSpotAreas[0].Contains(p)){
			return Cursors.SizeNWSE;
		}
		if(this.HotSpotAreas[1].Contains(p)){
			return Cursors.SizeNS;
		}
		if(this.HotSpotAreas[2].Contains(p)){
			return Cursors.SizeNESW;
		}

		if(this.HotSpotAreas[3].Contains(p)){
			return Cursors.SizeWE;
		}
		if(this.HotSpotAreas[5].Contains(p)){
			return Cursors.SizeWE;
		}

		if(this.HotSpotAreas[6].Contains(p)){
			return Cursors.SizeNESW;
		}
		if(this.HotSpotAreas[7].Contains(p)){
			return Cursors.SizeNS;
		}
		if(this.HotSpotAreas[8].Contains(p)){
			return Cursors.SizeNWSE;
		}

		return Cursors.Default;
	}
}
}

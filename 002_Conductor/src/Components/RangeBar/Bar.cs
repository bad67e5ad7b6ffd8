using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;

using Java.Lang;

using System;

namespace Conductor.Components.RangeBar
{
    /**
     * Class handling the bar used for RangeBars. This bar consists of several
     * evenly spaced tick circles, optionally with labels above or below them,
     * and determines which tick is nearest to a thumb.
     */
    class Bar : View
    {

        /** Resources object to obtain display metrics. */
        private Resources mRes;

        /** Paint for the bar. */
        private Paint mBarPaint;

        /** Paint for the ticks. */
        private Paint mTickPaint;

        /** Paint for the tick labels. */
        private Paint mLabelPaint;

        /** The left coordinate of the bar. */
        private float mLeftX;

        /** The right coordinate of the bar. */
        private float mRightX;

        /** The y coordinate of the bar. */
        private float mY;

        /** The number of segments the bar is split into when thumbs are added. */
        private int mNumSegments;

        /** The spacing between adjacent ticks. */
        private float mTickDistance;

        /** The height of the ticks. */
        private float mTickHeight;

        // Tick label attributes.
        /** Color of the tick label text. */
        private Color mTickLabelColor;

        /** Color of the selected tick label text. */
        private Color mTickLabelSelectedColor;
        /** Array of strings to be written above the tick marks. */
        private string[] mTickTopLabels;

        /** Array of strings to be written below the tick marks. */
        private string[] mTickBottomLabels;

        /** String to display when no label is specified. */
        private string mTickDefaultLabel;

        /** Size of the tick label text, measured in sp. */
        private float mTickLabelSize;

        /** Constructor for initializing the display bar. */
        public Bar(Context ctx, float x, float y, float length, int tickCount,
                float tickHeight, Color tickColor, float barWeight,
                Color barColor, bool isBarRounded) : base(ctx)
        {

            // Get the Android resources.
            mRes = ctx.Resources;

            // Init the x and y coords of the bar.
            mLeftX = x;
            mRightX = x + length;
            mY = y;

            // Init the segment and tick markers.
            mNumSegments = tickCount - 1;
            // N ticks give N-1 segments. Example: length 300 with 5 ticks gives 4 segments 75
            // apart. tickCount must be at least 2, or the float division by zero makes the spacing
            // infinite.
            mTickDistance = length / mNumSegments;
            mTickHeight = tickHeight;

            // Init the paintbrush for the main bar.
            mBarPaint = new Paint();
            mBarPaint.Color = barColor;
            mBarPaint.StrokeWidth = barWeight;
            mBarPaint.AntiAlias = true;
            if (isBarRounded)
                mBarPaint.StrokeCap = Paint.Cap.Round;

            // Init the paintbrush for the ticks.
            mTickPaint = new Paint();
            mTickPaint.Color = tickColor;
            // Ticks use the bar's stroke width.
            mTickPaint.StrokeWidth = barWeight;
            mTickPaint.AntiAlias = true;

        }

        /** Constructor for initializing the display bar and setting tick labels. */
        public Bar(Context ctx, float x, float y, float length, int tickCount,
                float tickHeight, Color tickColor, float barWeight,
                Color barColor, bool isBarRounded, Color tickLabelColor,
                Color tickLabelSelectedColor, string[] tickTopLabels,
                string[] tickBottomLabels, string tickDefaultLabel,
                float tickLabelSize) : this(ctx, x, y, length, tickCount, tickHeight, tickColor, barWeight, barColor, isBarRounded)
        {

            // Init tick labels, if there are any.
            if (tickTopLabels != null || tickBottomLabels != null)
            {

                // Init the paintbrush for the tick label text.
                mLabelPaint = new Paint();
                // Label fields are set only when at least one label array is given. Otherwise
                // mLabelPaint stays null and drawTicks draws no labels.
                mLabelPaint.Color = tickLabelColor;
                mLabelPaint.AntiAlias = true;

                // Set the corresponding fields.
                mTickLabelColor = tickLabelColor;
                mTickLabelSelectedColor = tickLabelSelectedColor;
                mTickTopLabels = tickTopLabels;
                mTickBottomLabels = tickBottomLabels;
                mTickDefaultLabel = tickDefaultLabel;
                mTickLabelSize = tickLabelSize;
            }

        }

        /** Draw the bar as a line from end to end. */
        public void draw(Canvas canvas)
        {
            try
            {
                // Draw a line from end to end.
                canvas.DrawLine(mLeftX, mY, mRightX, mY, mBarPaint);
            }
            catch (NullPointerException) { }
        }

        /** Retrieve the left x coordinate. */
        public float getLeftX()
        {
            return mLeftX;
        }

        /** Retrieve the right x coordinate. */
        public float getRightX()
        {
            return mRightX;
        }

        /** Retrieve the x coordinate of the tick nearest to the specified PinView. */
        public float getNearestTickCoordinate(PinView thumb)
        {
            int nearestTickIndex = getNearestTickIndex(thumb);
            // Example: index 2, left edge 20 and spacing 75 give 20 + 150 = 170.
            return mLeftX + (nearestTickIndex * mTickDistance);
        }

        /** Retrieve the index of the tick nearest to the specified PinView. */
        public int getNearestTickIndex(PinView thumb)
        {

            // Calculate the index to return.
            int nearestTickIndex = (int)(((thumb.GetX() - mLeftX + (mTickDistance / 2f)) / mTickDistance));

            // Set the value to bounds that are valid.
            if (nearestTickIndex > mNumSegments)
            {
                nearestTickIndex = mNumSegments;
            }
            else if (nearestTickIndex < 0)
            {
                nearestTickIndex = 0;
            }

            // Return the found index.
            return nearestTickIndex;
        }

        /** Set a new tick count. */
        public void setTickCount(int tickCount)
        {
            // Get the Bar length.
            float barLength = mRightX - mLeftX;

            // Calculate the new parameters.
            mNumSegments = tickCount - 1;
            mTickDistance = barLength / mNumSegments;
        }

        /** Get tick label at the specified index or the default if out of range. */
        private string getTickLabel(int index, string[] labels)
        {

            // if the index is within range of the array, return the label at
            // the index; otherwise, return the default string
            if (index < labels.Length)
            {
                return labels[index];
            }

            return mTickDefaultLabel;
        }

        /** Get the tick label displayed at the top. */
        private string getTickTopLabel(int index)
        {
            return getTickLabel(index, mTickTopLabels);
        }

        /** Get the tick label displayed at the bottom. */
        private string getTickBottomLabel(int index)
        {
            return getTickLabel(index, mTickBottomLabels);
        }

        /** Draws the tick marks and their labels. */
        public void drawTicks(Canvas canvas, float pinRadius, PinView rightThumb)
        {
            drawTicks(canvas, pinRadius, rightThumb, null);
        }

        /** Draws the tick marks. */
        public void drawTicks(Canvas canvas, float pinRadius,
                PinView rightThumb, PinView leftThumb)
        {
            bool withLabels = false;

            try
            {

                if (mLabelPaint != null)
                {
                    // set the label size by converting the specified sp to raw
                    // pixel
                    int labelPixelSize = (int)TypedValue.ApplyDimension(
                            ComplexUnitType.Sp, mTickLabelSize,
                            mRes.DisplayMetrics);
                    mLabelPaint.TextSize = labelPixelSize;

                    withLabels = true;
                }

                // Go through all the tick marks and draw them on the canvas.
                for (int i = 0; i < mNumSegments; i++)
                {

                    // Find the x position of the relevant tick mark on the
                    // canvas.
                    float x = (i * mTickDistance) + mLeftX;

                    // Draw the tick on the canvas.
                    canvas.DrawCircle(x, mY, mTickHeight, mTickPaint);

                    if (withLabels)
                    {
                        if (mTickTopLabels != null)
                        {
                            // draw the top tick label
                            drawTickLabel(canvas, getTickTopLabel(i), x,
                                    pinRadius, (i == 0), false, true,
                                    rightThumb, leftThumb);
                        }

                        if (mTickBottomLabels != null)
                        {
                            // draw the bottom tick label
                            drawTickLabel(canvas, getTickBottomLabel(i), x,
                                    pinRadius, (i == 0), false, false,
                                    rightThumb, leftThumb);
                        }
                    }
                }

                // Draw the last tick mark on the canvas.
                canvas.DrawCircle(mRightX, mY, mTickHeight, mTickPaint);

                if (withLabels)
                {
                    if (mTickTopLabels != null)
                    {
                        // draw the last top tick label
                        drawTickLabel(canvas, getTickTopLabel(mNumSegments),
                                mRightX, pinRadius, false, true, true,
                                rightThumb, leftThumb);
                    }

                    if (mTickBottomLabels != null)
                    {
                        // draw the last bottom tick label
                        drawTickLabel(canvas, getTickBottomLabel(mNumSegments),
                                mRightX, pinRadius, false, true, false,
                                rightThumb, leftThumb);
                    }
                }
            }
            // Handle possible exceptions.
            catch (ObjectDisposedException) { }
            catch (NullPointerException) { }
        }

        /**
         * Draws the tick label at a specified index. The label is center-aligned
         * to the tick.
         * 
         * @param canvas
         *            The parent canvas
         * @param label
         *            The string to display
         * @param x
         *            The x coordinate
         * @param pinRadius
         *            The distance between the label and the bar
         * @param first
         *            True if this is the first tick
         * @param last
         *            True if this is tha last tick
         * @param isTop
         *            True if this is a label above the tick
         */
        private void drawTickLabel(Canvas canvas, string label, float x, float pinRadius, bool first, bool last, bool isTop, PinView rightThumb, PinView leftThumb)
        {

            // Get the bounds of the text so that it can be centered.
            Rect bounds = new Rect();
            mLabelPaint.GetTextBounds(label, 0, label.Length, bounds);

            // Correctly set text size
            mLabelPaint.TextSize = (int)TypedValue.ApplyDimension(
                    ComplexUnitType.Sp, mTickLabelSize, mRes.DisplayMetrics);

            // Adjust x and y according to text bounds (center it)
            float newX = x - bounds.Width() / 2;

            // Adjust for tick height, if applicable.
            if (first)
            {
                newX += mTickHeight;
            }
            else if (last)
            {
                newX -= mTickHeight;
            }

            // If it this tick is one of the thumbs, color it differently
            // (selected color).
            bool isInTargetZone = rightThumb.isInTargetZone(x, mY);
            if (!isInTargetZone && leftThumb != null)
            {
                isInTargetZone = leftThumb.isInTargetZone(x, mY);
            }
            if (isInTargetZone)
            {
                mLabelPaint.Color = mTickLabelSelectedColor;
            }
            else
            {
                mLabelPaint.Color = mTickLabelColor;
            }

            // Determine whether the text will be above or below the tick.
            float newY;
            // Top labels sit above the bar by the text height plus pinRadius, and bottom labels
            // sit the same distance below. The y value is the text baseline.
            if (isTop)
            {
                // Above the tick.
                newY = mY - bounds.Height() - pinRadius;
            }
            else
            {
                // Below the tick.
                newY = mY + bounds.Height() + pinRadius;
            }

            // Draw the text on the canvas at the calculated location.
            canvas.DrawText(label, newX, newY, mLabelPaint);
        }

    }
}

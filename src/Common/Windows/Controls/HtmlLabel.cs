using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;

namespace PellaLor.Common.Windows.Controls
{
	/// <summary>
	/// An HTML subset rendering label.
	/// </summary>
	[ComVisible(false)]
	public sealed class HtmlLabel: Control
	{
		/// <summary>
		/// The valid element types supported by HTML.
		/// </summary>
		[ComVisible(false)]
		internal enum ElementType
		{
			/// <summary>
			/// An element that is not supported.
			/// </summary>
			Other,

			/// <summary>
			/// An anchor element for links.
			/// </summary>
			[TagAttribute("a")]
			Anchor,

			/// <summary>
			/// A bold element when text should be rendered in bold.
			/// </summary>
			[TagAttribute("b")]
			Bold,

			/// <summary>
			/// A brush element for controling the drawing brush.
			/// </summary>
			[TagAttribute("brush")]
			Brush,

			/// <summary>
			/// A font element for changing the font attributes.
			/// </summary>
			[TagAttribute("font")]
			Font,

			/// <summary>
			/// An italic element when text should be rendered in italic.
			/// </summary>
			[TagAttribute("i")]
			Italic,

			/// <summary>
			/// An image element.
			/// </summary>
			[TagAttribute("img")]
			Image,

			/// <summary>
			/// A strikeout element when text should be rendered with a strikeout.
			/// </summary>
			[TagAttribute("s")]
			Strikeout,

			/// <summary>
			/// An underline element when text should be rendered with an underline.
			/// </summary>
			[TagAttribute("u")]
			Underline,

			/// <summary>
			/// A break element for creating line breaks.
			/// </summary>
			[TagAttribute("br")]
			Break,

			/// <summary>
			/// A new paragraph element for moving offsets by one and a half line height.
			/// </summary>
			[TagAttribute("p")]
			Paragraph
		}

		/// <summary>
		/// The valid brush drawing modes.
		/// </summary>
		[ComVisible(false)]
		internal enum BrushType
		{
			/// <summary>
			/// Default solid or texture brush drawing mode.
			/// </summary>
			Default,

			/// <summary>
			/// Linear gradient brush drawing mode.
			/// </summary>
			LinearGradient,

			/// <summary>
			/// Shadow brush drawing mode.
			/// </summary>
			Shadow
		}

		/// <summary>
		/// The tag attribute for associating HTML element labels with enumeration values.
		/// </summary>
		[AttributeUsage(AttributeTargets.Field)]
		[ComVisible(false)]
		internal sealed class TagAttribute: Attribute
		{
			/// <summary>
			/// The tag text that ParseElement compares case-insensitively.
			/// </summary>
			private string mTag;

			public TagAttribute(string tag)
			{
				mTag = tag;
			}

			public string Tag
			{
				get { return mTag; }
			}
		}

		/// <summary>
		/// Provides data for the HtmlLabel.LinkClicked event.
		/// </summary>
		[ComVisible(false)]
		public sealed class LinkClickedEventArgs: EventArgs
		{
			private readonly string mId;
			private readonly string mInnerText;
			private readonly string mInnerHtml;

			/// <summary>
			/// Provides data for the HtmlLabel.LinkClicked event.
			/// </summary>
			/// <param name="id"> The Id of the link clicked.</param>
			public LinkClickedEventArgs(string id, string innerText, string innerHtml)
			{
				mId = id;
                mInnerText = innerText;
                mInnerHtml = innerHtml;
			}
		}

		/// <summary>
		/// Represents the method that will handle the HtmlLabel.LinkClicked event.
		/// </summary>
		[ComVisible(false)]
		public delegate void HtmlLabelLinkClickedEventHandler(object sender, LinkClickedEventArgs e);

		/// <summary>
		/// A clickable rectangle for one anchor, with the id and contents reported when it is
		/// clicked.
		/// </summary>
		[ComVisible(false)]
		private class LinkRegion
		{
			private RectangleF mBounds;
			private string mId;
			private string mInnerText;
			private string mInnerHtml;

			public LinkRegion()
			{
				mBounds = RectangleF.Empty;
				mId = String.Empty;
				mInnerText = String.Empty;
				mInnerHtml = String.Empty;
			}

            public RectangleF Bounds
            {
                get { return mBounds; }
                set { mBounds = value; }
            }

            public string Id
            {
                get { return mId; }
                set { mId = value; }
            }

            public string InnerText
            {
                get { return mInnerText; }
                set { mInnerText = value; }
            }

            public string InnerHtml
            {
                get { return mInnerHtml; }
                set { mInnerHtml = value; }
            }
		}

		/// <summary>
		/// The rendering context for one nesting level: font, color, link state and image source.
		/// </summary>
		[ComVisible(false)]
		private class StackItem
		{
			private BrushType mBrushType;
			private Color mColor;
			private Color mEndingColor;
			private Font mFont;
			private float mGradientAngle;
			private string mId;
			private bool mIsLink;
			private bool mIsImage;
			private float mOffset;
			private Color mShadowColor;
			private string mSource;
			private Color mStartingColor;
			private string mText;

			public StackItem(Font font, Color color)
			{
				mBrushType = BrushType.Default;
				mColor = color;
				mEndingColor = Color.Empty;
				mFont = font;
				mId = String.Empty;
				mSource = String.Empty;
				mStartingColor = Color.Empty;
				mText = String.Empty;
			}

            public BrushType BrushType
            {
                get { return mBrushType; }
                set { mBrushType = value; }
            }

            public Color Color
            {
                get { return mColor; }
                set { mColor = value; }
            }

            public Color EndingColor
            {
                set { mEndingColor = value; }
            }

            public float GradientAngle
            {
                set { mGradientAngle = value; }
            }

            public string Id
            {
                get { return mId; }
                set { mId = value; }
            }

            public bool IsImage
            {
                set { mIsImage = value; }
            }

            public bool IsLink
            {
                get { return mIsLink; }
                set { mIsLink = value; }
            }

            public Font Font
            {
                get { return mFont; }
                set { mFont = value; }
            }

            public float Offset
            {
                set { mOffset = value; }
            }

            public Color ShadowColor
            {
                set { mShadowColor = value; }
            }

            public string Source
            {
                get { return mSource; }
                set { mSource = value; }
            }

            public Color StartingColor
            {
                set { mStartingColor = value; }
            }

            public string Text
            {
                get { return mText; }
                set { mText = value; }
            }

			public StackItem Clone()
			{
				// MemberwiseClone is shallow. The clone shares the same Font instance, and
				// elements that change the font assign a new Font instead of mutating it.
				StackItem clone = (StackItem)MemberwiseClone();
				clone.Source = String.Empty;
				return clone;
			}
		}

		private LinkRegion mCurrentLinkRegion;
		private SolidBrush mForeColorBrush;
		private LinkRegion[] mHtmlLinkRegions;
		private NameTable mHtmlNameTable;
		private ImageList mImageList;
		private ArrayList mBitmapImages;
		private int mPaddingX;
		private int mPaddingY;
		private HtmlLabelLinkClickedEventHandler LinkClicked;
		private string mHtml = String.Empty;
		private string mImageBaseHref = String.Empty;
		private Color mLinkColor = Color.Blue;

		public HtmlLabel(): this(String.Empty)
		{
		}

		/// <param name="body"> The HTML body to render in the control.</param>
		public HtmlLabel(string body)
		{
			mHtml = body;
			// This lets a transparent BackColor be set on the control.
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}

		/// <summary>
		/// Sets the HTML body to render in the control.
		/// </summary>
        public string Text
        {
            set
            {
                mHtml = value;
                Invalidate();
                // Update paints at once, so the link regions match the new body before the next
                // mouse move.
                Update();
            }
        }

		private SolidBrush ForeColorBrush
		{
			get { return mForeColorBrush; }
            set { mForeColorBrush = value; }
		}

		/// <summary>
		/// The default color of text marking links.
		/// </summary>
		[Category("HtmlLabel"), Description("The default color of text marking links."),
			DefaultValue(typeof(Color), "Blue")]
		public Color LinkColor
		{
            get { return mLinkColor; }
		}

		private LinkRegion[] LinkRegions
		{
			get { return mHtmlLinkRegions; }
		}

		private NameTable HtmlNameTable
		{
			get
			{
				// The name table is built lazily and shared by every parse on this control.
				if (mHtmlNameTable == null)
				{
					mHtmlNameTable = new NameTable();

					mHtmlNameTable.Add("a");
					mHtmlNameTable.Add("b");
					mHtmlNameTable.Add("brush");
					mHtmlNameTable.Add("color");
					mHtmlNameTable.Add("face");
					mHtmlNameTable.Add("font");
					mHtmlNameTable.Add("html");
					mHtmlNameTable.Add("id");
					mHtmlNameTable.Add("img");
					mHtmlNameTable.Add("src");
				}

				return mHtmlNameTable;
			}
		}

		/// <summary>
		/// The ImageList to use when displaying images in the control.
		/// </summary>
		[Category("HtmlLabel"), Description("The ImageList to use when displaying images in the control.")]
		public ImageList ImageList
		{
			get
			{
				if (mImageList == null)
					mImageList = new ImageList();

				return mImageList;
			}
		}

        public ArrayList BitmapImages
        {
            get
            {
                if( mBitmapImages == null )
                    mBitmapImages = new ArrayList();

                return mBitmapImages;
            }
        }

        /// <summary>
        /// The base path for images.
        /// </summary>
        [Category("HtmlLabel"), Description("The base path for images."), 
            Editor(typeof(FolderNameEditor), typeof(UITypeEditor)), DefaultValue("")]
        public string BaseHref
        {
            get { return mImageBaseHref; }
        }

		private LinkRegion CurrentLinkRegion
		{
			get { return mCurrentLinkRegion; }
			set { mCurrentLinkRegion = value; }
		}

		/// <summary>
		/// Gets the mouse cursor associated with this control.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override Cursor Cursor
		{
			get { return base.Cursor; }
		}

		/// <summary>
		/// Releases the unmanaged resources used by the System.Windows.Forms.Control and its child controls and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"> True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (this.ForeColorBrush != null)
				this.ForeColorBrush.Dispose();

			// The BitmapImages getter creates the list if needed, so the Clear call below never
			// sees a null field.
			foreach (Bitmap bitmap in this.BitmapImages)
				if (bitmap != null)
					bitmap.Dispose();

			this.mBitmapImages.Clear();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Raises the LinkClicked event.
		/// </summary>
		/// <param name="e"> An LinkClickedEventArgs that contains the event data.</param>
		private void OnLinkClicked(LinkClickedEventArgs e)
		{
			if (LinkClicked != null)
				LinkClicked(this, e);
		}

		/// <summary>
		/// Raises the MouseLeave event.
		/// </summary>
		/// <param name="e"> An EventArgs that contains the event data.</param>
		protected override void OnMouseLeave(EventArgs e)
		{
			Cursor.Current = Cursors.Default;
			base.OnMouseLeave(e);
		}

		/// <summary>
		/// Raises the MouseMove event.
		/// </summary>
		/// <param name="e"> A MouseEventArgs that contains the event data.</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// The cursor and current region are reset on every move. The first region that
			// contains the point wins.
			if (LinkRegions != null)
			{
				PointF point = e.Location;

				Cursor.Current = Cursors.Default;
				CurrentLinkRegion = null;
                foreach (LinkRegion region in LinkRegions)
                {
                    if (region.Bounds.Contains(point))
                    {
                        Cursor.Current = Cursors.Hand;
                        CurrentLinkRegion = region;
                        break;
                    }
                }
			}

			base.OnMouseMove(e);
		}

		/// <summary>
		/// Raises the Paint event.
		/// </summary>
		/// <param name="e"> A PaintEventArgs that contains the event data.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			
			// The brush is created once, from ForeColor at the first paint.
			if (ForeColorBrush == null)
				ForeColorBrush = new SolidBrush(ForeColor);

			// Link regions are rebuilt on every paint, so hit-testing always matches what was last
			// drawn.
			Render(e.Graphics, mHtml, out mHtmlLinkRegions);
		}

		/// <param name="g"> The Graphics object to use to draw the string.</param>
		/// <param name="html"> The string to draw.</param>
		/// <param name="linkRegions"> The link regions.</param>
		private void Render(Graphics g, string html, out LinkRegion[] linkRegions)
		{
			StringBuilder currentHtml = new StringBuilder(html.Length);
			LinkRegion currentLinkRegion = null;
			ArrayList htmlLinkRegions = new ArrayList();
			float offsetX = mPaddingX;
			float offsetY = mPaddingY;
			Stack stack = new Stack();
			StackItem stackItem = new StackItem(this.Font, this.ForeColor);
			XmlTextReader xmlReader = null;
			XmlTextWriter xmlWriter = null;

			linkRegions = null;
			stack.Push(stackItem);

			try
			{
				// Replace non-breaking space with a blank and enclose within an HTML element.
				xmlReader = new XmlTextReader(new StringReader("<html>" + html.Replace("&nbsp;", " ") + "</html>"), HtmlNameTable);
				// Whitespace nodes are kept so that spaces between elements are drawn and advance
				// the pen like any other text.
				xmlReader.WhitespaceHandling = WhitespaceHandling.All;
				xmlWriter = new XmlTextWriter(new StringWriter(currentHtml, CultureInfo.InvariantCulture));

				while (xmlReader.Read())
				{
					switch (xmlReader.NodeType)
					{
						case XmlNodeType.Element:
							switch (this.RenderElement(xmlReader, xmlWriter, stack, ref offsetX, ref offsetY))
							{
								case ElementType.Anchor:
									currentLinkRegion = new LinkRegion();
                                    currentLinkRegion.Id = ((StackItem)stack.Peek()).Id;
                                    // The link's height comes from the font of the last rendered
                                    // text item, not from the anchor's own context.
                                    currentLinkRegion.Bounds = new RectangleF(offsetX, offsetY, 0, stackItem.Font.Height);
                                    currentLinkRegion.InnerText = String.Empty;
                                    currentLinkRegion.InnerHtml = String.Empty;
									break;

								case ElementType.Bold:
								case ElementType.Brush:
								case ElementType.Font:
								case ElementType.Italic:
								case ElementType.Strikeout:
								case ElementType.Underline:
									break;

								case ElementType.Image:
									// Only an image with a source pushed its own context.
									if (((StackItem)stack.Peek()).Source.Length > 0)
									{
										this.RenderImage((StackItem)stack.Peek(), g, ref offsetX, ref offsetY);

										// Images do not have an ending element.
										stack.Pop();
									}
									break;

								case ElementType.Break:
									offsetX = mPaddingX;
									// A break moves the pen to the left padding and one line down.
									// With a font height of 13, y grows by 14.
									offsetY += (stackItem.Font.Height + 1);
									break;

								case ElementType.Paragraph:
									offsetX = mPaddingX;
									// A paragraph moves down one and a half lines, truncated. With
									// a font height of 13, (13 + 1) * 1.5 = 21.
									offsetY += (int)((stackItem.Font.Height + 1) * 1.5);
									break;
							}

							break;

						case XmlNodeType.Text:
						case XmlNodeType.Whitespace:
							// The text is set on a copy, never on the stacked context. Clone also
							// clears Source, so a text item never carries an image source.
							stackItem = (StackItem)stack.Peek();
							stackItem = stackItem.Clone();
							stackItem.Text = xmlReader.Value;

							if (stackItem.IsLink)
							{
                                // Text inside a link is collected as plain text for the event and
                                // also written to the HTML writer.
                                currentLinkRegion.InnerText += xmlReader.Value;
                                xmlWriter.WriteString(xmlReader.Value);
							}

							this.RenderString(stackItem, g, ref offsetX, ref offsetY);
							break;

						// Ending elements.
						case XmlNodeType.EndElement:
							switch (RenderEndElement(xmlReader, xmlWriter, stack))
							{
								case ElementType.Anchor:
                                    currentLinkRegion.InnerHtml = currentHtml.ToString();
                                    currentHtml.Length = 0;
									// The width is the pen's x at the end minus its x at the
									// start, both taken from the current pen position.
									currentLinkRegion.Bounds = new RectangleF(currentLinkRegion.Bounds.X, currentLinkRegion.Bounds.Y, offsetX - currentLinkRegion.Bounds.X, currentLinkRegion.Bounds.Height);
									htmlLinkRegions.Add(currentLinkRegion);
									break;

								case ElementType.Paragraph:
									offsetX = mPaddingX;
									offsetY += (int)((stackItem.Font.Height + 1) * 1.5);
									break;
							}

							break;
					}
				}
			}
			catch (XmlException)
			{
			}
			finally
			{
				xmlReader.Close();
			}

			// Regions are returned even when parsing stopped early.
			linkRegions = (LinkRegion[])htmlLinkRegions.ToArray(typeof(LinkRegion));
		}

		/// <param name="xmlReader"> An XmlTextReader that should be positioned at an element.</param>
		/// <param name="xmlWriter"> An XmlTextWriter to use when writing elements to an HTML fragment.</param>
		/// <param name="stack"> A stack that contains rendering context.</param>
		/// <param name="offsetX"> The x-coordinate of the current offset.</param>
		/// <param name="offsetY"> The y-coordinate of the current offset.</param>
		/// <returns> An element type.</returns>
		private ElementType RenderElement(XmlTextReader xmlReader, XmlTextWriter xmlWriter, Stack stack, ref float offsetX, ref float offsetY)
		{
			bool empty = xmlReader.IsEmptyElement;
			bool writeElement = true;
			// Every element starts from a copy of the current context, so changes never leak into
			// the enclosing element's entry.
			StackItem stackItem = ((StackItem)stack.Peek()).Clone();
			ElementType elementType = ParseElement(xmlReader.Name);

			switch (elementType)
			{
				case ElementType.Anchor:
					this.RenderElementAnchor(xmlReader, stack, stackItem);
					writeElement = false;
					break;

				case ElementType.Bold:
					stackItem.Font = new Font(stackItem.Font, stackItem.Font.Style | FontStyle.Bold);
					stack.Push(stackItem);
					break;

				case ElementType.Brush:
					this.RenderElementBrush(xmlReader, stack, stackItem);
					writeElement = false;
					break;

				case ElementType.Font:
					this.RenderElementFont(xmlReader, xmlWriter, stack, stackItem);
					writeElement = false;
					break;

				case ElementType.Image:
					RenderElementImage(xmlReader, xmlWriter, stack, stackItem);
					writeElement = false;
					break;

				case ElementType.Italic:
					stackItem.Font = new Font(stackItem.Font, stackItem.Font.Style | FontStyle.Italic);
					stack.Push(stackItem);
					break;

				case ElementType.Strikeout:
					stackItem.Font = new Font(stackItem.Font, stackItem.Font.Style | FontStyle.Strikeout);
					stack.Push(stackItem);
					break;

				case ElementType.Underline:
					stackItem.Font = new Font(stackItem.Font, stackItem.Font.Style | FontStyle.Underline);
					stack.Push(stackItem);
					break;
			}

			// Elements are echoed to the writer only inside a link, which builds the link's
			// InnerHtml. Anchor, brush, font and image write their own markup or none at all.
			if (writeElement && stackItem.IsLink)
			{
				xmlWriter.WriteStartElement(xmlReader.Name);
				if (xmlReader.HasAttributes && xmlReader.MoveToFirstAttribute())
				{
					do
					{
						xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);
					} while (xmlReader.MoveToNextAttribute());
				}
			}

			// An empty element has no EndElement node, so it is closed here at once.
			if (stackItem.IsLink)
				if (empty && elementType != ElementType.Anchor && elementType != ElementType.Brush)
					xmlWriter.WriteEndElement();

			if (empty && elementType != ElementType.Image && stack.Peek() == stackItem)
				stack.Pop();

			return elementType;
		}

		/// <param name="xmlReader"> An XmlTextReader that is positioned at the element to be rendered.</param>
		/// <param name="stack"> A stack that contains the rendering context.</param>
		/// <param name="stackItem"> A stack item to use for pushing onto the stack.</param>
		private void RenderElementAnchor(XmlTextReader xmlReader, Stack stack, StackItem stackItem)
		{
			// A nested anchor throws ArgumentException. Only XmlException is caught in Render, so
			// this propagates out of OnPaint.
			if (((StackItem)stack.Peek()).IsLink)
			{
				ResourceManager rm = new ResourceManager(typeof(HtmlLabel));
				throw new ArgumentException(rm.GetString("NestedAnchorError"));
			}

			if (xmlReader.HasAttributes && xmlReader.MoveToFirstAttribute())
			{
				do
				{
					switch (xmlReader.Name.ToLower(CultureInfo.InvariantCulture))
					{
						case "id":
							// ReadAttributeValue moves the reader onto the attribute's value node.
							// An anchor counts as a link only when its id has a text value;
							// otherwise it is still pushed so that its end element has something
							// to pop.
							if (xmlReader.ReadAttributeValue())
								if (xmlReader.NodeType == System.Xml.XmlNodeType.Text)
								{
									stackItem.Color = this.LinkColor;
									stackItem.Font = new Font(stackItem.Font, stackItem.Font.Style | FontStyle.Underline);
									stackItem.Id = xmlReader.Value;
									stackItem.IsLink = true;
								}
							break;
					}
				} while (xmlReader.MoveToNextAttribute());
			}

			stack.Push(stackItem);
		}

		/// <param name="xmlReader"> An XmlTextReader that is positioned at the element to be rendered.</param>
		/// <param name="stack"> A stack that contains the rendering context.</param>
		/// <param name="stackItem"> A stack item to use for pushing onto the stack.</param>
		private void RenderElementBrush(XmlTextReader xmlReader, Stack stack, StackItem stackItem)
		{
			if (xmlReader.HasAttributes && xmlReader.MoveToFirstAttribute())
			{
				do
				{
					switch (xmlReader.Name.ToLower(CultureInfo.InvariantCulture))
					{
						case "type":
							if (xmlReader.ReadAttributeValue())
							{
								try
								{
									stackItem.BrushType = (BrushType)Enum.Parse(typeof(BrushType), xmlReader.Value, true);
								}
								catch (ArgumentException)
								{
									stackItem.BrushType = BrushType.Default;
								}
							}
							break;

						case "shadowcolor":
							if (xmlReader.ReadAttributeValue())
								stackItem.ShadowColor = ParseColor(xmlReader.Value);
							break;

						case "startingcolor":
							if (xmlReader.ReadAttributeValue())
								stackItem.StartingColor = ParseColor(xmlReader.Value);
							break;

						case "endingcolor":
							if (xmlReader.ReadAttributeValue())
								stackItem.EndingColor = ParseColor(xmlReader.Value);
							break;

						case "gradientangle":
							if (xmlReader.ReadAttributeValue())
							{
								try
								{
									stackItem.GradientAngle = float.Parse(xmlReader.Value, CultureInfo.InvariantCulture);
								}
								catch (FormatException)
								{
									// An unparsable angle falls back to 0, as does the offset below.
									stackItem.GradientAngle = 0;
								}
							}
							break;

						case "offset":
							if (xmlReader.ReadAttributeValue())
							{
								try
								{
									stackItem.Offset = float.Parse(xmlReader.Value, CultureInfo.InvariantCulture);
								}
								catch (FormatException)
								{
									stackItem.Offset = 0;
								}
							}
							break;
					}
				} while (xmlReader.MoveToNextAttribute());
			}

			stack.Push(stackItem);
		}

		/// <param name="xmlReader"> An XmlTextReader that is positioned at the element to be rendered.</param>
		/// <param name="xmlWriter"> An Xml writer to use when writing the attributes of links.</param>
		/// <param name="stack"> A stack that contains the rendering context.</param>
		/// <param name="stackItem"> A stack item to use for pushing onto the stack.</param>
		private void RenderElementFont(XmlTextReader xmlReader, XmlTextWriter xmlWriter, Stack stack, StackItem stackItem)
		{
			if (stackItem.IsLink)
				xmlWriter.WriteStartElement(xmlReader.Name);

			if (xmlReader.HasAttributes && xmlReader.MoveToFirstAttribute())
			{
				do
				{
					if (stackItem.IsLink)
						xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);

					switch (xmlReader.Name.ToLower(CultureInfo.InvariantCulture))
					{
						case "face":
							if (xmlReader.ReadAttributeValue())
								if (xmlReader.NodeType == System.Xml.XmlNodeType.Text)
									stackItem.Font = new Font(xmlReader.Value, stackItem.Font.Size, stackItem.Font.Style);
							break;

						case "color":
							if (xmlReader.ReadAttributeValue())
								if (xmlReader.NodeType == System.Xml.XmlNodeType.Text)
									stackItem.Color = ParseColor(xmlReader.Value);
							break;
					}
				} while (xmlReader.MoveToNextAttribute());
			}

			stack.Push(stackItem);
		}

		/// <param name="xmlReader"> An XmlTextReader that is positioned at the element to be rendered.</param>
		/// <param name="xmlWriter"> An Xml writer to use when writing the attributes of links.</param>
		/// <param name="stack"> A stack that contains the rendering context.</param>
		/// <param name="stackItem"> A stack item to use for pushing onto the stack.</param>
		private static void RenderElementImage(XmlTextReader xmlReader, XmlTextWriter xmlWriter, Stack stack, StackItem stackItem)
		{
			if (stackItem.IsLink)
				xmlWriter.WriteStartElement(xmlReader.Name);

			if (xmlReader.HasAttributes && xmlReader.MoveToFirstAttribute())
			{
				do
				{
					if (stackItem.IsLink)
						xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);

					switch (xmlReader.Name.ToLower(CultureInfo.InvariantCulture))
					{
						case "src":
							if (xmlReader.ReadAttributeValue())
								if (xmlReader.NodeType == System.Xml.XmlNodeType.Text && xmlReader.Value.Length > 0)
								{
									stackItem.Source = xmlReader.Value;
									stackItem.IsImage = true;
									// The image context is pushed only when src has a text value.
									stack.Push(stackItem);
								}
							break;

					}
				} while (xmlReader.MoveToNextAttribute());
			}
		}

		/// <param name="xmlReader"> An XmlTextReader that is positioned at the element to be rendered.</param>
		/// <param name="xmlWriter"> An Xml writer to use when writing the ending link element.</param>
		/// <param name="stack"> A stack that contains the rendering context.</param>
		/// <returns> An element type.</returns>
		private static ElementType RenderEndElement(XmlTextReader xmlReader, XmlTextWriter xmlWriter, Stack stack)
		{
			// Only container elements pop here. Image, break and paragraph push nothing that
			// lasts, and unknown elements push nothing at all, so they must not pop.
			ElementType elementType = ParseElement(xmlReader.Name);

			switch (elementType)
			{
				case ElementType.Anchor:
				case ElementType.Bold:
				case ElementType.Brush:
				case ElementType.Font:
				case ElementType.Italic:
				case ElementType.Strikeout:
				case ElementType.Underline:
					stack.Pop();
					break;
			}

			// This check runs after the pop. A closing tag is written only while still inside a
			// link, so an anchor's own end tag is never written.
			if (elementType != ElementType.Brush && ((StackItem)stack.Peek()).IsLink)
				xmlWriter.WriteEndElement();

			return elementType;
		}

		/// <param name="stackItem"> The context for rendering the image.</param>
		/// <param name="g"> The Graphics object to use to draw the string.</param>
		/// <param name="offsetX"> The x-coordinate of the current offset.</param>
		/// <param name="offsetY"> The y-coordinate of the current offset.</param>
		private void RenderImage(StackItem stackItem, Graphics g, ref float offsetX, ref float offsetY)
		{
			float imageWidth;
			bool downloaded = true;
			Image image = null;

			try
			{
				// A Source starting with '#' is an index into ImageList. One starting with '$' is
				// an index into BitmapImages. Anything else is a file path appended to BaseHref.
				if (stackItem.Source[0] == '#')
                    image = this.ImageList.Images[int.Parse(stackItem.Source.Remove(0, 1), CultureInfo.InvariantCulture)];
                else if (stackItem.Source[0] == '$')
                {
                    image = (Bitmap)BitmapImages[int.Parse(stackItem.Source.Remove(0, 1), CultureInfo.InvariantCulture)];
                    // Bitmaps from BitmapImages are owned by the control and released in Dispose,
                    // so they are not disposed after drawing. Other images are disposed in the
                    // finally block.
                    downloaded = false;
                }
				else
					image = new Bitmap(this.BaseHref + stackItem.Source);

				// Adjust the size of the image to fit the height of the control if it is larger.
				if (image.Height > this.Height)
				{
					// Images taller than the control are scaled to its height and keep their
					// aspect ratio. For example, a 32x64 image in a control 40 high is drawn 20
					// wide.
					imageWidth = (float)image.Width * ((float)Height / (float)image.Height);
					g.DrawImage(image, new RectangleF(offsetX, offsetY, imageWidth, Height));
				}
				else
				{
					g.DrawImage(image, new PointF(offsetX, offsetY));
					imageWidth = image.Width;
				}
			}
			catch (ArgumentException)
			{
				// An image that fails with ArgumentException takes no width, so the content after
				// it does not move.
				imageWidth = 0;
			}
			finally
			{
				if (image != null)
					if (downloaded)
						image.Dispose();
			}

			offsetX += imageWidth;
		}

		/// <param name="stackItem"> The context for rendering the string.</param> 
		/// <param name="g"> The Graphics object to use to draw the string.</param>
		/// <param name="offsetX"> The x-coordinate of the current offset.</param>
		/// <param name="offsetY"> The y-coordinate of the current offset.</param>
		private void RenderString(StackItem stackItem, Graphics g, ref float offsetX, ref float offsetY)
		{
			Brush brush = null;
			Brush shadowBrush = null;

			brush = new SolidBrush(stackItem.Color);

			// Bounds the size of the rectangle to trim any text exceeding the bounds of the control.
            using (StringFormat stringFormat = new StringFormat())
            {
                stringFormat.Trimming = StringTrimming.Word;

                string currentText = null;
                int characterCount = 0;
                int linesFilled = 0;
                int i = 0;
                int textLength = stackItem.Text.Length;

                // Each pass measures the remaining text against the width left on the line and a
                // single line height. It draws the characters that fit, then wraps to the left
                // padding if any text remains.
                while (i != textLength)
                {
                    currentText = stackItem.Text.Substring(i, textLength - i);

                    SizeF textSize = g.MeasureString(currentText, stackItem.Font, new SizeF(this.ClientRectangle.Width - offsetX, stackItem.Font.Height), stringFormat, out characterCount, out linesFilled);

                    // At the line start at least one character is drawn, so the loop always advances.
                    if (characterCount == 0 && offsetX == mPaddingX)
                        characterCount = 1;

                    if (i + characterCount != textLength)
                        currentText = stackItem.Text.Substring(i, characterCount);

                    i += characterCount;

                    g.DrawString(currentText, stackItem.Font, brush, offsetX, offsetY);

                    if (i != textLength)
                    {
                        offsetX = mPaddingX;
                        offsetY += (stackItem.Font.Height + 1);
                    }
                    else
                        offsetX += textSize.Width;
                }

                // Always dispose of the brushes used.
                brush.Dispose();
                brush = null;
                if (shadowBrush != null)
                {
                    shadowBrush.Dispose();
                    shadowBrush = null;
                }
            }
		}

		/// <param name="color"> The colors's value as an RGB hexidecimal string or a known color name.</param>
		/// <returns> A Color object.</returns>
		private Color ParseColor(string color)
		{
			Color newColor;
			
			if (color[0] == '#')
			{
				try
				{
					// Each channel comes from two hex digits. For example, "#FF8000" gives 255,
					// 128, 0. A string too short or not hex falls back to ForeColor.
					newColor = Color.FromArgb(int.Parse(color.Substring(1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture), int.Parse(color.Substring(3, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture), int.Parse(color.Substring(5, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
				}
				catch (ArgumentOutOfRangeException)
				{
					newColor = ForeColor;
				}
				catch (FormatException)
				{
					newColor = ForeColor;
				}
			}
			else
			{
				// A name that is not a known color also falls back to ForeColor.
				newColor = Color.FromName(color);

				if (!newColor.IsKnownColor)
					newColor = ForeColor;
			}

			return newColor;
		}

		/// <summary>
		/// Retrieves the appropriate element enumeration for an element tag.
		/// </summary>
		/// <param name="name"> The element tag to match.</param>
		/// <returns> An element type if one is found, otherwise ElementType.Other.</returns>
		private static ElementType ParseElement(string name)
		{
			ElementType match = ElementType.Other;
            System.Reflection.FieldInfo field;
			TagAttribute[] attributes;

			// Matching is case-insensitive and uses reflection on every call. Other has no tag, so
			// it is the result when nothing matches.
			foreach (ElementType element in Enum.GetValues(typeof(ElementType)))
			{
				field = element.GetType().GetField(element.ToString());
				attributes = (TagAttribute[])field.GetCustomAttributes(typeof(TagAttribute), false);

				if (attributes.Length > 0)
					if (String.Compare(attributes[0].Tag, name, true, CultureInfo.InvariantCulture) == 0)
						match = element;
			}

			return match;
		}

		/// <summary>
		/// Processes Windows messages.
		/// </summary>
		/// <param name="m"> The Windows System.Windows.Forms.Message to process.</param>
		protected override void WndProc(ref Message m)
		{
			// Only this message is intercepted; every other message goes through the default
			// handling.
			if (m.Msg == 513)
			{
				Point point = PointToClient(new Point(Control.MousePosition.X, Control.MousePosition.Y));

				// A press within a scrollbar's width of the right edge goes to the default
				// handling. Elsewhere the message is not passed on, and a click raises LinkClicked
				// for the region found by the last mouse move.
				if (point.X >= this.Width - SystemInformation.VerticalScrollBarWidth && point.X <= Width)
					base.WndProc(ref m);
				else
					if (CurrentLinkRegion != null)
						OnLinkClicked(new LinkClickedEventArgs(CurrentLinkRegion.Id, CurrentLinkRegion.InnerText, CurrentLinkRegion.InnerHtml));
			}
			else
				base.WndProc(ref m);
		}
	}
}

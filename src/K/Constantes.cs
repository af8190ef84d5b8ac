namespace BriveVo
{
    namespace K
    {
        /// <summary>
        /// Specifies alignment and distribution characteristics along the x-axis for several shapes.
        /// </summary>
        public static class cdrAlignDistributeH
        {
            /// <summary>
            /// No alignment or distribution along the x-axis.
            /// </summary>
            public const int cdrAlignDistributeHNone = 0;
            /// <summary>
            /// Align the right sides of objects' bounding boxes.
            /// </summary>
            public const int cdrAlignDistributeHAlignRight = 1;
            /// <summary>
            /// Align the left sides of objects' bounding boxes.
            /// </summary>
            public const int cdrAlignDistributeHAlignLeft = 2;
            /// <summary>
            /// Align the middle points between the left-most point and the right-most point of objects' bounding boxes.
            /// </summary>
            public const int cdrAlignDistributeHAlignCenter = 3;
            /// <summary>
            /// Evenly distribute objects so that their right-most points are equally spaced apart.
            /// </summary>
            public const int cdrAlignDistributeHDistributeRight = 4;
            /// <summary>
            /// Evenly distribute objects so that their left-most points are equally spaced apart.
            /// </summary>
            public const int cdrAlignDistributeHDistributeLeft = 5;
            /// <summary>
            /// Evenly distribute objects so that the middle points between their left-most points and the right-most points are equally spaced apart.
            /// </summary>
            public const int cdrAlignDistributeHDistributeCenter = 6;
            /// <summary>
            /// Evenly distribute objects so that the gap between the right-most point of each object and the left-most point of the next object, going from left to right, is the same distance as all the other gaps.
            /// </summary>
            public const int cdrAlignDistributeHDistributeSpacing = 7;
        }

        /// <summary>
        /// Specifies alignment and distribution characteristics along the y-axis for several shapes.
        /// </summary>
        public static class cdrAlignDistributeV
        {
            /// <summary>
            /// No alignment or distribution along the y-axis.
            /// </summary>
            public const int cdrAlignDistributeVNone = 0;
            /// <summary>
            /// Align the top borders of objects' bounding boxes.
            /// </summary>
            public const int cdrAlignDistributeVAlignTop = 1;
            /// <summary>
            /// Align the bottom borders of objects' bounding boxes.
            /// </summary>
            public const int cdrAlignDistributeVAlignBottom = 2;
            /// <summary>
            /// Align the middle points between the top-most point and the bottom-most point of objects' bounding boxes.
            /// </summary>
            public const int cdrAlignDistributeVAlignCenter = 3;
            /// <summary>
            /// Evenly distribute objects so that their top-most points are equally spaced apart.
            /// </summary>
            public const int cdrAlignDistributeVDistributeTop = 4;
            /// <summary>
            /// Evenly distribute objects so that their bottom-most points are equally spaced apart.
            /// </summary>
            public const int cdrAlignDistributeVDistributeBottom = 5;
            /// <summary>
            /// Evenly distribute objects so that the middle points between their top-most and bottom-most points are equally spaced apart.
            /// </summary>
            public const int cdrAlignDistributeVDistributeCenter = 6;
            /// <summary>
            /// Evenly distribute objects so that the gap between the bottom-most point of each object and the top-most point of the next object, going from top to bottom, is the same distance as all the other gaps.
            /// </summary>
            public const int cdrAlignDistributeVDistributeSpacing = 7;
        }

        /// <summary>
        /// The reference point for aligning several shapes.
        /// </summary>
        public static class cdrAlignShapesTo
        {
            /// <summary>
            /// To last selected.
            /// </summary>
            public const int cdrAlignShapesToLastSelected = 0;
            /// <summary>
            /// To edge of page.
            /// </summary>
            public const int cdrAlignShapesToEdgeOfPage = 1;
            /// <summary>
            /// To center of page.
            /// </summary>
            public const int cdrAlignShapesToCenterOfPage = 2;
            /// <summary>
            /// To grid.
            /// </summary>
            public const int cdrAlignShapesToGrid = 3;
            /// <summary>
            /// To point.
            /// </summary>
            public const int cdrAlignShapesToPoint = 4;
        }

        /// <summary>
        /// Specifies whether to align shapes along their edges, their centers, or both.
        /// </summary>
        public static class cdrAlignType
        {
            /// <summary>
            /// Align left.
            /// </summary>
            public const int cdrAlignLeft = 1;
            /// <summary>
            /// Align right.
            /// </summary>
            public const int cdrAlignRight = 2;
            /// <summary>
            /// Align horizontally centered.
            /// </summary>
            public const int cdrAlignHCenter = 3;
            /// <summary>
            /// Align top.
            /// </summary>
            public const int cdrAlignTop = 4;
            /// <summary>
            /// Align bottom.
            /// </summary>
            public const int cdrAlignBottom = 8;
            /// <summary>
            /// Align vertically centered.
            /// </summary>
            public const int cdrAlignVCenter = 12;
        }

        /// <summary>
        /// Specifies the justification for the paragraph text of a text range. 
        /// </summary>
        public static class cdrAlignment
        {
            /// <summary>
            /// No alignment.
            /// </summary>
            public const int cdrNoAlignment = 0;
            /// <summary>
            /// Align text with the left edge of the frame.
            /// </summary>
            public const int cdrLeftAlignment = 1;
            /// <summary>
            /// Align text with the right edge of the frame.
            /// </summary>
            public const int cdrRightAlignment = 2;
            /// <summary>
            /// Center the text in the frame.
            /// </summary>
            public const int cdrCenterAlignment = 3;
            /// <summary>
            /// Justify the paragraph, uniformly spacing the words the width of the column. 
            /// </summary>
            public const int cdrFullJustifyAlignment = 4;
            /// <summary>
            /// Force justify alignment.
            /// </summary>
            public const int cdrForceJustifyAlignment = 5;
            /// <summary>
            /// Mixed justification.
            /// </summary>
            public const int cdrMixedAlignment = 6;
        }

        /// <summary>
        /// Specifies the type of antialiasing used. 
        /// </summary>
        public static class cdrAntiAliasingType
        {
            /// <summary>
            /// No antialiasing.
            /// </summary>
            public const int cdrNoAntiAliasing = 0;
            /// <summary>
            /// Normal antialiasing.
            /// </summary>
            public const int cdrNormalAntiAliasing = 1;
            /// <summary>
            /// Supersampling.
            /// </summary>
            public const int cdrSupersampling = 2;
        }

        /// <summary>
        /// Determines what action should occur at startup.
        /// </summary>
        public static class cdrAppStartupMode
        {
            /// <summary>
            /// Default action.
            /// </summary>
            public const int cdrStartupWelcomeScreen = 0;
            /// <summary>
            /// Starts a new graphic document without drawing an initial page.
            /// </summary>
            public const int cdrStartupNewDocument = 1;
            /// <summary>
            /// Displays an Open File dialog box.
            /// </summary>
            public const int cdrStartupOpenDocument = 2;
            /// <summary>
            /// Opens the last saved file.
            /// </summary>
            public const int cdrStartupLastEditedDocument = 3;
            /// <summary>
            /// Displays a New From Template dialog box.
            /// </summary>
            public const int cdrStartupNewFromTemplate = 4;
            /// <summary>
            /// Opens DRAWtips.
            /// </summary>
            public const int cdrStartupTutorial = 5;
            /// <summary>
            /// Startup with no action specified.
            /// </summary>
            public const int cdrStartupDoNothing = 6;
        }

        /// <summary>
        /// The class of the Corel application.
        /// </summary>
        public static class cdrApplicationClass
        {
            /// <summary>
            /// Creative graphics application.
            /// </summary>
            public const int cdrCreativeGraphics = 0;
            /// <summary>
            /// Technical graphics application.
            /// </summary>
            public const int cdrTechnicalGraphics = 1;
        }

        /// <summary>
        /// Specifies a Corel product actively logged in.
        /// </summary>
        public static class cdrApplicationID
        {
            /// <summary>
            /// CorelDRAW is actively logged in.
            /// </summary>
            public const int cdrCorelDRAW = 0;
            /// <summary>
            /// Corel® DESIGNER is actively logged in.
            /// </summary>
            public const int cdrCorelDESIGNER = 1;
        }

        /// <summary>
        /// Specifies a user authentication.
        /// </summary>
        public static class cdrAuthorAuthentication
        {
            /// <summary>
            /// Cannot be identified.
            /// </summary>
            public const int cdrAuthorAuthenticationUndefined = -1;
            /// <summary>
            /// Not logged in.
            /// </summary>
            public const int cdrAuthorAuthenticationGuest = 0;
            /// <summary>
            /// Logged in with G Suite.
            /// </summary>
            public const int cdrAuthorAuthenticationGSuite = 1;
            /// <summary>
            /// Logged in with Office 365.
            /// </summary>
            public const int cdrAuthorAuthenticationO365 = 2;
            /// <summary>
            /// Logged in with a local account.
            /// </summary>
            public const int cdrAuthorAuthenticationCDA = 3;
        }

        /// <summary>
        /// Specifies the blend mode.
        /// </summary>
        public static class cdrBlendMode
        {
            /// <summary>
            /// Steps.
            /// </summary>
            public const int cdrBlendSteps = 0;
            /// <summary>
            /// Spacing.
            /// </summary>
            public const int cdrBlendSpacing = 1;
        }

        /// <summary>
        /// Specifies the region type to use when filtering CGM files.
        /// </summary>
        public static class cdrCGMRegionType
        {
            /// <summary>
            /// Rectangle.
            /// </summary>
            public const int cdrCGMRectangleRegion = 0;
            /// <summary>
            /// Polygon.
            /// </summary>
            public const int cdrCGMPolygonRegion = 1;
        }

        /// <summary>
        /// Defines clone properties.
        /// </summary>
        public static class cdrCloneLinkType
        {
            /// <summary>
            /// Fill, identifies properties from IDs 0.
            /// </summary>
            public const int cdrCloneFill = 1;
            /// <summary>
            /// Outline, identifies properties from IDs 1-3.
            /// </summary>
            public const int cdrCloneOutline = 2;
            /// <summary>
            /// Shape, identifies properties from IDs 4.
            /// </summary>
            public const int cdrCloneShape = 4;
            /// <summary>
            /// Transform, identifies properties from IDs 5-6.
            /// </summary>
            public const int cdrCloneTransform = 8;
            /// <summary>
            /// Bitmap color mask, identifies properties from IDs 7-15.
            /// </summary>
            public const int cdrCloneBmpColorMask = 16;
            /// <summary>
            /// All properties, including fill, outline, shape, transform and bitmap color mask.
            /// </summary>
            public const int cdrCloneAll = 31;
        }

        /// <summary>
        /// Specifies a different color model.
        /// </summary>
        public static class cdrColorType
        {
            /// <summary>
            /// Pantone color model.
            /// </summary>
            public const int cdrColorPantone = 1;
            /// <summary>
            /// CMYK color model.
            /// </summary>
            public const int cdrColorCMYK = 2;
            /// <summary>
            /// CMY color model.
            /// </summary>
            public const int cdrColorCMY = 4;
            /// <summary>
            /// RGB color model.
            /// </summary>
            public const int cdrColorRGB = 5;
            /// <summary>
            /// HSB color model.
            /// </summary>
            public const int cdrColorHSB = 6;
            /// <summary>
            /// HLS color model.
            /// </summary>
            public const int cdrColorHLS = 7;
            /// <summary>
            /// Black and white color model.
            /// </summary>
            public const int cdrColorBlackAndWhite = 8;
            /// <summary>
            /// Gray color model.
            /// </summary>
            public const int cdrColorGray = 9;
            /// <summary>
            /// YIQ color model.
            /// </summary>
            public const int cdrColorYIQ = 11;
            /// <summary>
            /// Lab color model.
            /// </summary>
            public const int cdrColorLab = 12;
            /// <summary>
            /// Pantone hex/link color model.
            /// </summary>
            public const int cdrColorPantoneHex = 14;
            /// <summary>
            /// Registration color.
            /// </summary>
            public const int cdrColorRegistration = 20;
            /// <summary>
            /// Spot color model.
            /// </summary>
            public const int cdrColorSpot = 25;
            /// <summary>
            /// Mixed.
            /// </summary>
            public const int cdrColorMixed = 99;
            /// <summary>
            /// User ink.
            /// </summary>
            public const int cdrColorUserInk = 22;
            /// <summary>
            /// Multi-channel.
            /// </summary>
            public const int cdrColorMultiChannel = 26;
        }

        /// <summary>
        /// Specifies whether a command has been selected.
        /// </summary>
        public static class cdrCommandCheckState
        {
            /// <summary>
            /// Unchecked.
            /// </summary>
            public const int cdrCommandUnchecked = 0;
            /// <summary>
            /// Checked.
            /// </summary>
            public const int cdrCommandChecked = 1;
        }

        /// <summary>
        /// Specifies the category for the shape of the comment in the document.
        /// </summary>
        public static class cdrCommentAnnotationType
        {
            /// <summary>
            /// Freehand.
            /// </summary>
            public const int cdrCommentAnnotationFreehand = 0;
            /// <summary>
            /// Hotspot comment.
            /// </summary>
            public const int cdrCommentAnnotationHotspot = 1;
            /// <summary>
            /// Arrow comment.
            /// </summary>
            public const int cdrCommentAnnotationArrow = 2;
            /// <summary>
            /// Highlight comment.
            /// </summary>
            public const int cdrCommentAnnotationHighlight = 3;
            /// <summary>
            /// Rectangle comment.
            /// </summary>
            public const int cdrCommentAnnotationRectangle = 4;
            /// <summary>
            /// Ellipse comment.
            /// </summary>
            public const int cdrCommentAnnotationEllipse = 5;
            /// <summary>
            /// A co-editing comment.
            /// </summary>
            public const int cdrCommentAnnotationCoEditing = 6;
        }

        /// <summary>
        /// Specifies the status of the comment in the comment thread.
        /// </summary>
        public static class cdrCommentStatus
        {
            /// <summary>
            /// The issue in the comment is ongoing.
            /// </summary>
            public const int cdrCommentStatusOpen = 0;
            /// <summary>
            /// The issue in the comment is concluded.
            /// </summary>
            public const int cdrCommentStatusResolved = 1;
            /// <summary>
            /// The issue in the comment is reappearing and will continue through feedback.
            /// </summary>
            public const int cdrCommentStatusReopened = 2;
        }

        /// <summary>
        /// Specifies the type of the comment.
        /// </summary>
        public static class cdrCommentType
        {
            /// <summary>
            /// Additional auditee comment to the author comment.
            /// </summary>
            public const int cdrCommonComment = 0;
            /// <summary>
            /// Comment to state the issue is resolved.
            /// </summary>
            public const int cdrResolvedComment = 1;
            /// <summary>
            /// Comment to reopen resolution status.
            /// </summary>
            public const int cdrReopenedComment = 2;
        }

        /// <summary>
        /// Specifies the type of conditional comparison you want render filters to perform.
        /// </summary>
        public static class cdrCompareCondition
        {
            /// <summary>
            /// Equals.
            /// </summary>
            public const int cdrCompareEquals = 0;
            /// <summary>
            /// Greater.
            /// </summary>
            public const int cdrCompareGreater = 1;
            /// <summary>
            /// Less.
            /// </summary>
            public const int cdrCompareLess = 2;
            /// <summary>
            /// At least.
            /// </summary>
            public const int cdrCompareAtLeast = 3;
            /// <summary>
            /// At most.
            /// </summary>
            public const int cdrCompareAtMost = 4;
        }

        /// <summary>
        /// Specifies the type of conditional comparison you want render filter to perform.
        /// </summary>
        public static class cdrCompareType
        {
            /// <summary>
            /// Shape type.
            /// </summary>
            public const int cdrCompareShapeType = 1;
            /// <summary>
            /// Fill type.
            /// </summary>
            public const int cdrCompareFillType = 2;
            /// <summary>
            /// Fill.
            /// </summary>
            public const int cdrCompareFill = 4;
            /// <summary>
            /// Outline width.
            /// </summary>
            public const int cdrCompareOutlineWidth = 8;
            /// <summary>
            /// Outline color.
            /// </summary>
            public const int cdrCompareOutlineColor = 16;
            /// <summary>
            /// Outline.
            /// </summary>
            public const int cdrCompareOutline = 32;
            /// <summary>
            /// Shape width.
            /// </summary>
            public const int cdrCompareShapeWidth = 64;
            /// <summary>
            /// Shape height.
            /// </summary>
            public const int cdrCompareShapeHeight = 128;
        }

        /// <summary>
        /// Specifies the degree of compression to use when exporting bitmaps.
        /// </summary>
        public static class cdrCompressionType
        {
            /// <summary>
            /// None.
            /// </summary>
            public const int cdrCompressionNone = 0;
            /// <summary>
            /// LZW compression.
            /// </summary>
            public const int cdrCompressionLZW = 1;
            /// <summary>
            /// PackBits compression.
            /// </summary>
            public const int cdrCompressionPackBits = 2;
            /// <summary>
            /// Huffman compression.
            /// </summary>
            public const int cdrCompressionHuffman = 3;
            /// <summary>
            /// 1-dimensional CCITT Group III compression.
            /// </summary>
            public const int cdrCompressionCCITT3_1d = 4;
            /// <summary>
            /// 2-dimensional CCITT Group III compression.
            /// </summary>
            public const int cdrCompressionCCITT3_2d = 5;
            /// <summary>
            /// CCITT Group IV compression.
            /// </summary>
            public const int cdrCompressionCCITT4 = 6;
            /// <summary>
            /// RLE for TIFF-LW for BMP.
            /// </summary>
            public const int cdrCompressionRLE_LW = 7;
            /// <summary>
            /// ZIP compression (this includes all the compression Corel* *PHOTO-PAINT* *exports).
            /// </summary>
            public const int cdrCompressionZIP = 7;
            /// <summary>
            /// JPEG compression (A Lossy compression).
            /// </summary>
            public const int cdrCompressionJPEG = 8;
        }

        /// <summary>
        /// Specifies connector shape types.
        /// </summary>
        public static class cdrConnectorType
        {
            /// <summary>
            /// Straight line connector.
            /// </summary>
            public const int cdrConnectorStraight = 0;
            /// <summary>
            /// Right angle connector.
            /// </summary>
            public const int cdrConnectorRightAngle = 1;
            /// <summary>
            /// B-Spline connector.
            /// </summary>
            public const int cdrConnectorBSpline = 2;
            /// <summary>
            /// Bezier connector.
            /// </summary>
            public const int cdrConnectorBezier = 3;
            /// <summary>
            /// Object connector.
            /// </summary>
            public const int cdrConnectorObject = 4;
        }

        /// <summary>
        /// Specifies the contour effect corner style.
        /// </summary>
        public static class cdrContourCornerType
        {
            /// <summary>
            /// Bevel.
            /// </summary>
            public const int cdrContourCornerBevel = 0;
            /// <summary>
            /// Offset bevel.
            /// </summary>
            public const int cdrContourCornerOffsetBevel = 1;
            /// <summary>
            /// Round.
            /// </summary>
            public const int cdrContourCornerRound = 2;
            /// <summary>
            /// Mitered bevel.
            /// </summary>
            public const int cdrContourCornerMiteredBevel = 3;
            /// <summary>
            /// Mitered offset bevel.
            /// </summary>
            public const int cdrContourCornerMiteredOffsetBevel = 4;
            /// <summary>
            /// Mitered round.
            /// </summary>
            public const int cdrContourCornerMiteredRound = 5;
        }

        /// <summary>
        /// Specifies the loction of contour effect.
        /// </summary>
        public static class cdrContourDirection
        {
            /// <summary>
            /// Inside.
            /// </summary>
            public const int cdrContourInside = 0;
            /// <summary>
            /// Outside.
            /// </summary>
            public const int cdrContourOutside = 1;
            /// <summary>
            /// To Center.
            /// </summary>
            public const int cdrContourToCenter = 2;
        }

        /// <summary>
        /// Specifies the contour effect end cap setting.
        /// </summary>
        public static class cdrContourEndCapType
        {
            /// <summary>
            /// Butt cap.
            /// </summary>
            public const int cdrContourButtCap = 0;
            /// <summary>
            /// Round cap.
            /// </summary>
            public const int cdrContourRoundCap = 1;
            /// <summary>
            /// Square cap.
            /// </summary>
            public const int cdrContourSquareCap = 2;
        }

        /// <summary>
        /// Specifies which properties to copy from the source shape.
        /// </summary>
        public static class cdrCopyProperties
        {
            /// <summary>
            /// Copies the outline color.
            /// </summary>
            public const int cdrCopyOutlineColor = 1;
            /// <summary>
            /// Copies the outline pen.
            /// </summary>
            public const int cdrCopyOutlinePen = 2;
            /// <summary>
            /// Copies the fill.
            /// </summary>
            public const int cdrCopyFill = 4;
            /// <summary>
            /// Copies text attributes.
            /// </summary>
            public const int cdrCopyTextAttrs = 8;
        }

        /// <summary>
        /// Specifies the corner type.
        /// </summary>
        public static class cdrCornerType
        {
            /// <summary>
            /// Round.
            /// </summary>
            public const int cdrCornerTypeRound = 0;
            /// <summary>
            /// Scallop.
            /// </summary>
            public const int cdrCornerTypeScallop = 1;
            /// <summary>
            /// Chamfer.
            /// </summary>
            public const int cdrCornerTypeChamfer = 2;
        }

        /// <summary>
        /// Specifies system windows and application cursors.
        /// </summary>
        public static class cdrCursorShape
        {
            /// <summary>
            /// Busy (AppStarting).
            /// </summary>
            public const int cdrCursorWinAppStarting = 0;
            /// <summary>
            /// Arrow.
            /// </summary>
            public const int cdrCursorWinArrow = 1;
            /// <summary>
            /// Cross.
            /// </summary>
            public const int cdrCursorWinCross = 2;
            /// <summary>
            /// Help.
            /// </summary>
            public const int cdrCursorWinHelp = 3;
            /// <summary>
            /// IBeam.
            /// </summary>
            public const int cdrCursorWinIbeam = 4;
            /// <summary>
            /// No.
            /// </summary>
            public const int cdrCursorWinNo = 5;
            /// <summary>
            /// SizeAll.
            /// </summary>
            public const int cdrCursorWinSizeAll = 6;
            /// <summary>
            /// SizeNESW.
            /// </summary>
            public const int cdrCursorWinSizeNeSw = 7;
            /// <summary>
            /// SizeNS.
            /// </summary>
            public const int cdrCursorWinSizeNs = 8;
            /// <summary>
            /// SizeNWSE.
            /// </summary>
            public const int cdrCursorWinSizeNwSe = 9;
            /// <summary>
            /// SizeWE.
            /// </summary>
            public const int cdrCursorWinSizeWe = 10;
            /// <summary>
            /// UpArrow.
            /// </summary>
            public const int cdrCursorWinUpArrow = 11;
            /// <summary>
            /// Wait.
            /// </summary>
            public const int cdrCursorWinWait = 12;
            /// <summary>
            /// Small.
            /// </summary>
            public const int cdrCursorSmallcrosshair = 301;
            /// <summary>
            /// Pick.
            /// </summary>
            public const int cdrCursorPick = 305;
            /// <summary>
            /// Node.
            /// </summary>
            public const int cdrCursorNodeEdit = 306;
            /// <summary>
            /// EyeDrop.
            /// </summary>
            public const int cdrCursorEyeDrop = 326;
            /// <summary>
            /// Extended pick.
            /// </summary>
            public const int cdrCursorExtPick = 351;
            /// <summary>
            /// No Pick.
            /// </summary>
            public const int cdrCursorPickNone = 305;
            /// <summary>
            /// Pen Join.
            /// </summary>
            public const int cdrCursorPenJoin = 380;
            /// <summary>
            /// OverTarget.
            /// </summary>
            public const int cdrCursorPickOvertarget = 396;
            /// <summary>
            /// Trim Single.
            /// </summary>
            public const int cdrCursorTrimSingle = 428;
            /// <summary>
            /// Weld Single.
            /// </summary>
            public const int cdrCursorWeldSingle = 430;
            /// <summary>
            /// Intersect Single.
            /// </summary>
            public const int cdrCursorIntersectSingle = 432;
        }

        /// <summary>
        /// Specifies the attributes and drawing properties of a path element
        /// </summary>
        public static class cdrCurveElementFlags
        {
            /// <summary>
            /// Path element is selected (applicable only when the nodes are selected with the Shape tool).
            /// </summary>
            public const int cdrFlagSelected = 1;
            /// <summary>
            /// Set if the element was created by the user as opposed to automatically created for anti-aliasing.
            /// </summary>
            public const int cdrFlagUser = 4;
            /// <summary>
            /// Subpath is closed.
            /// </summary>
            public const int cdrFlagClosed = 8;
            /// <summary>
            /// Set if the point is valid.
            /// </summary>
            public const int cdrFlagValid = 128;
        }

        /// <summary>
        /// Specifies path element types.
        /// </summary>
        public static class cdrCurveElementType
        {
            /// <summary>
            /// Start of a subpath (SetPos in GDI; moveto in PostScript).
            /// </summary>
            public const int cdrElementStart = 0;
            /// <summary>
            /// Line (LineTo in GDI; lineto in PostScript).
            /// </summary>
            public const int cdrElementLine = 1;
            /// <summary>
            /// Bezier curve (poly-Bezier in GDI; curveto in PostScript).
            /// </summary>
            public const int cdrElementCurve = 2;
            /// <summary>
            /// Bezier control point for a curve segment.
            /// </summary>
            public const int cdrElementControl = 3;
        }

        /// <summary>
        /// Specifies data format type.
        /// </summary>
        public static class cdrDataFormatType
        {
            /// <summary>
            /// General data.
            /// </summary>
            public const int cdrFormatGeneral = 0;
            /// <summary>
            /// DateTime.
            /// </summary>
            public const int cdrFormatDateTime = 1;
            /// <summary>
            /// Linear and Angular.
            /// </summary>
            public const int cdrFormatLinearAngular = 2;
            /// <summary>
            /// Numeric.
            /// </summary>
            public const int cdrFormatNumeric = 3;
        }

        /// <summary>
        /// Specifies data type.
        /// </summary>
        public static class cdrDataType
        {
            /// <summary>
            /// String.
            /// </summary>
            public const int cdrDataTypeString = 0;
            /// <summary>
            /// Number.
            /// </summary>
            public const int cdrDataTypeNumber = 1;
            /// <summary>
            /// Event.
            /// </summary>
            public const int cdrDataTypeEvent = 2;
            /// <summary>
            /// Action.
            /// </summary>
            public const int cdrDataTypeAction = 3;
        }

        /// <summary>
        /// Specifies the angular unit of measurement for dimension lines.
        /// </summary>
        public static class cdrDimensionAngularUnits
        {
            /// <summary>
            /// degrees.
            /// </summary>
            public const int cdrDimensionUnitDegrees = 0;
            /// <summary>
            /// Radians.
            /// </summary>
            public const int cdrDimensionUnitRadians = 1;
            /// <summary>
            /// Gradians.
            /// </summary>
            public const int cdrDimensionUnitGradians = 2;
            /// <summary>
            /// Degree symbol.
            /// </summary>
            public const int cdrDimensionUnitDegreesSymbol = 3;
        }

        /// <summary>
        /// Specifies the linear unit of measurement for dimension lines.
        /// </summary>
        public static class cdrDimensionLinearUnits
        {
            /// <summary>
            /// Inch symbol.
            /// </summary>
            public const int cdrDimensionUnitInX = 0;
            /// <summary>
            /// IN.
            /// </summary>
            public const int cdrDimensionUnitIN = 1;
            /// <summary>
            /// Inches.
            /// </summary>
            public const int cdrDimensionUnitInches = 2;
            /// <summary>
            /// Feet symbol.
            /// </summary>
            public const int cdrDimensionUnitFtX = 3;
            /// <summary>
            /// FT.
            /// </summary>
            public const int cdrDimensionUnitFT = 4;
            /// <summary>
            /// MI.
            /// </summary>
            public const int cdrDimensionUnitMI = 5;
            /// <summary>
            /// Miles.
            /// </summary>
            public const int cdrDimensionUnitMiles = 6;
            /// <summary>
            /// YDS.
            /// </summary>
            public const int cdrDimensionUnitYDS = 7;
            /// <summary>
            /// Yards.
            /// </summary>
            public const int cdrDimensionUnitYards = 8;
            /// <summary>
            /// M.
            /// </summary>
            public const int cdrDimensionUnitM = 9;
            /// <summary>
            /// Meters.
            /// </summary>
            public const int cdrDimensionUnitMeters = 10;
            /// <summary>
            /// KM.
            /// </summary>
            public const int cdrDimensionUnitKM = 11;
            /// <summary>
            /// Kilometers.
            /// </summary>
            public const int cdrDimensionUnitKilometers = 12;
            /// <summary>
            /// CM.
            /// </summary>
            public const int cdrDimensionUnitCM = 13;
            /// <summary>
            /// Centimeters.
            /// </summary>
            public const int cdrDimensionUnitCentimeters = 14;
            /// <summary>
            /// MM.
            /// </summary>
            public const int cdrDimensionUnitMM = 15;
            /// <summary>
            /// Millimeters.
            /// </summary>
            public const int cdrDimensionUnitMillimeters = 16;
            /// <summary>
            /// Picas.
            /// </summary>
            public const int cdrDimensionUnitPicas = 17;
            /// <summary>
            /// Points.
            /// </summary>
            public const int cdrDimensionUnitPoints = 18;
            /// <summary>
            /// Ciceros.
            /// </summary>
            public const int cdrDimensionUnitCiceros = 19;
            /// <summary>
            /// Didots.
            /// </summary>
            public const int cdrDimensionUnitDidots = 20;
        }

        /// <summary>
        /// Specifies the placement of dimension text in relation to dimension lines.
        /// </summary>
        public static class cdrDimensionPlacement
        {
            /// <summary>
            /// Above.
            /// </summary>
            public const int cdrDimensionAboveLine = 0;
            /// <summary>
            /// Within.
            /// </summary>
            public const int cdrDimensionWithinLine = 1;
            /// <summary>
            /// Below.
            /// </summary>
            public const int cdrDimensionBelowLine = 2;
        }

        /// <summary>
        /// Specifies the style for linear units of measurement for dimension lines.
        /// </summary>
        public static class cdrDimensionStyle
        {
            /// <summary>
            /// Decimal format.
            /// </summary>
            public const int cdrDimensionStyleDecimal = 0;
            /// <summary>
            /// Fractional format.
            /// </summary>
            public const int cdrDimensionStyleFractional = 1;
            /// <summary>
            /// Engineering format.
            /// </summary>
            public const int cdrDimensionStyleEngineering = 2;
            /// <summary>
            /// Architectural format.
            /// </summary>
            public const int cdrDimensionStyleArchitectural = 3;
        }

        /// <summary>
        /// Specifies the position of the delimiting parenthesis for dimension text.
        /// </summary>
        public static class cdrDimensionSymbol
        {
            /// <summary>
            /// None.
            /// </summary>
            public const int cdrDimensionSymbolNone = 0;
            /// <summary>
            /// 1 after.
            /// </summary>
            public const int cdrDimensionSymbol1After = 1;
            /// <summary>
            /// 1 before.
            /// </summary>
            public const int cdrDimensionSymbol1Before = 2;
            /// <summary>
            /// 3 after.
            /// </summary>
            public const int cdrDimensionSymbol3After = 3;
            /// <summary>
            /// 3 before.
            /// </summary>
            public const int cdrDimensionSymbol3Before = 4;
            /// <summary>
            /// D for diameter after.
            /// </summary>
            public const int cdrDimensionSymbolDAfter = 5;
            /// <summary>
            /// D for diameter before.
            /// </summary>
            public const int cdrDimensionSymbolDBefore = 6;
        }

        /// <summary>
        /// Specifies the type of dimension line.
        /// </summary>
        public static class cdrDimensionType
        {
            /// <summary>
            /// A linear dimension line.
            /// </summary>
            public const int cdrDimensionLinear = 0;
            /// <summary>
            /// An angular dimension line.
            /// </summary>
            public const int cdrDimensionAngular = 1;
        }

        /// <summary>
        /// Specifies a direction.
        /// </summary>
        public static class cdrDirection
        {
            /// <summary>
            /// Left.
            /// </summary>
            public const int cdrLeft = 0;
            /// <summary>
            /// Right.
            /// </summary>
            public const int cdrRight = 1;
            /// <summary>
            /// Up.
            /// </summary>
            public const int cdrUp = 2;
            /// <summary>
            /// Down.
            /// </summary>
            public const int cdrDown = 3;
        }

        /// <summary>
        /// Indicates how the intractable area repeted.
        /// </summary>
        public static class cdrDistanceMode
        {
            /// <summary>
            /// Interactive area is not repeated.
            /// </summary>
            public const int cdrModeNoOffset = 0;
            /// <summary>
            /// Interactive area is repeted with offset.
            /// </summary>
            public const int cdrModeOffset = 1;
            /// <summary>
            /// Interactive area is repeted with space length.
            /// </summary>
            public const int cdrModeSpacing = 2;
        }

        /// <summary>
        /// Specifies the predefined distortion effect type.
        /// </summary>
        public static class cdrDistortionType
        {
            /// <summary>
            /// Push/Pull.
            /// </summary>
            public const int cdrDistortionPushPull = 0;
            /// <summary>
            /// Zipper.
            /// </summary>
            public const int cdrDistortionZipper = 1;
            /// <summary>
            /// Twister.
            /// </summary>
            public const int cdrDistortionTwister = 2;
            /// <summary>
            /// Custom.
            /// </summary>
            public const int cdrDistortionCustom = 3;
        }

        /// <summary>
        /// Specifies an area of distribution for several shapes.
        /// </summary>
        public static class cdrDistributeArea
        {
            /// <summary>
            /// Distribute to active selection.
            /// </summary>
            public const int cdrDistributeToSelection = 0;
            /// <summary>
            /// Distribute to active page.
            /// </summary>
            public const int cdrDistributeToPage = 1;
            /// <summary>
            /// Distribute to rect.
            /// </summary>
            public const int cdrDistributeToRect = 2;
        }

        /// <summary>
        /// Specifies whether to distribute shapes vertically, horizontally, or both.
        /// </summary>
        public static class cdrDistributeType
        {
            /// <summary>
            /// Align left.
            /// </summary>
            public const int cdrDistributeLeft = 1;
            /// <summary>
            /// Align right.
            /// </summary>
            public const int cdrDistributeRight = 2;
            /// <summary>
            /// Align horizontally centered.
            /// </summary>
            public const int cdrDistributeHCenter = 3;
            /// <summary>
            /// Distribute horizontally evenly spaced.
            /// </summary>
            public const int cdrDistributeHSpacing = 4;
            /// <summary>
            /// Align top.
            /// </summary>
            public const int cdrDistributeTop = 8;
            /// <summary>
            /// Align bottom.
            /// </summary>
            public const int cdrDistributeBottom = 16;
            /// <summary>
            /// Align vertically centered.
            /// </summary>
            public const int cdrDistributeVCenter = 24;
            /// <summary>
            /// Distribute vertically evenly spaced.
            /// </summary>
            public const int cdrDistributeVSpacing = 32;
        }

        /// <summary>
        /// Specifies the type of dithering to be used on an bitmap.
        /// </summary>
        public static class cdrDitherType
        {
            /// <summary>
            /// No dithering.
            /// </summary>
            public const int cdrDitherNone = 0;
            /// <summary>
            /// Use ordered dithering.
            /// </summary>
            public const int cdrDitherOrdered = 1;
            /// <summary>
            /// Use Jarvis filter.
            /// </summary>
            public const int cdrDitherJarvis = 2;
            /// <summary>
            /// Use Stucki filter.
            /// </summary>
            public const int cdrDitherStucki = 3;
            /// <summary>
            /// Use Floyd-Steinberg error diffusion dithering.
            /// </summary>
            public const int cdrDitherFloyd = 4;
        }

        /// <summary>
        /// Constants for indicating a document type being printed.
        /// </summary>
        public static class cdrDocLayout
        {
            /// <summary>
            /// Full page.
            /// </summary>
            public const int cdrDocFullPage = 0;
            /// <summary>
            /// Book.
            /// </summary>
            public const int cdrDocBook = 1;
            /// <summary>
            /// Booklet.
            /// </summary>
            public const int cdrDocBooklet = 2;
            /// <summary>
            /// Tent card.
            /// </summary>
            public const int cdrDocTentCard = 3;
            /// <summary>
            /// Side fold card.
            /// </summary>
            public const int cdrDocSideFoldCard = 4;
            /// <summary>
            /// Top fold card.
            /// </summary>
            public const int cdrDocTopFoldCard = 5;
            /// <summary>
            /// Tri-fold brochure.
            /// </summary>
            public const int cdrDocTriFoldBrochure = 6;
        }

        /// <summary>
        /// Specifies drop shadow effect type.
        /// </summary>
        public static class cdrDropShadowType
        {
            /// <summary>
            /// Flat.
            /// </summary>
            public const int cdrDropShadowFlat = 0;
            /// <summary>
            /// Bottom.
            /// </summary>
            public const int cdrDropShadowBottom = 1;
            /// <summary>
            /// Top.
            /// </summary>
            public const int cdrDropShadowTop = 2;
            /// <summary>
            /// Left.
            /// </summary>
            public const int cdrDropShadowLeft = 3;
            /// <summary>
            /// Right.
            /// </summary>
            public const int cdrDropShadowRight = 4;
        }

        /// <summary>
        /// Specifies the duotone type to use.
        /// </summary>
        public static class cdrDuotoneType
        {
            /// <summary>
            /// Monotone.
            /// </summary>
            public const int cdrMonotone = 0;
            /// <summary>
            /// Duotone.
            /// </summary>
            public const int cdrDuotone = 1;
            /// <summary>
            /// Tritone.
            /// </summary>
            public const int cdrTritone = 2;
            /// <summary>
            /// Quadtone.
            /// </summary>
            public const int cdrQuadtone = 3;
        }

        /// <summary>
        /// Specifies the edge type.
        /// </summary>
        public static class cdrEdgeType
        {
            /// <summary>
            /// Linear.
            /// </summary>
            public const int cdrEdgeLinear = 0;
            /// <summary>
            /// Squared.
            /// </summary>
            public const int cdrEdgeSquared = 1;
            /// <summary>
            /// Flat.
            /// </summary>
            public const int cdrEdgeFlat = 2;
            /// <summary>
            /// Inverse Squared.
            /// </summary>
            public const int cdrEdgeInverseSquared = 3;
            /// <summary>
            /// Mesa.
            /// </summary>
            public const int cdrEdgeMesa = 4;
            /// <summary>
            /// Gaussian.
            /// </summary>
            public const int cdrEdgeGaussian = 5;
        }

        /// <summary>
        /// Specifies effect types
        /// </summary>
        public static class cdrEffectType
        {
            /// <summary>
            /// Blend effect.
            /// </summary>
            public const int cdrBlend = 0;
            /// <summary>
            /// Extrude effect.
            /// </summary>
            public const int cdrExtrude = 1;
            /// <summary>
            /// Envelope effect.
            /// </summary>
            public const int cdrEnvelope = 2;
            /// <summary>
            /// Text on path effect.
            /// </summary>
            public const int cdrTextOnPath = 3;
            /// <summary>
            /// Control path effect.
            /// </summary>
            public const int cdrControlPath = 4;
            /// <summary>
            /// Drop shadow effect.
            /// </summary>
            public const int cdrDropShadow = 5;
            /// <summary>
            /// Contour effect.
            /// </summary>
            public const int cdrContour = 6;
            /// <summary>
            /// Distortion effect.
            /// </summary>
            public const int cdrDistortion = 7;
            /// <summary>
            /// Perspective effect.
            /// </summary>
            public const int cdrPerspective = 8;
            /// <summary>
            /// Lens effect.
            /// </summary>
            public const int cdrLens = 9;
            /// <summary>
            /// Custom effect.
            /// </summary>
            public const int cdrCustomEffect = 10;
            /// <summary>
            /// Inner shadow effect.
            /// </summary>
            public const int cdrInnerShadow = 11;
        }

        /// <summary>
        /// Specifies an ellipse shape, whether it's a simple ellipse, an ellipse arc, or a pie slice.
        /// </summary>
        public static class cdrEllipseType
        {
            /// <summary>
            /// Simple ellipse.
            /// </summary>
            public const int cdrEllipse = 0;
            /// <summary>
            /// Ellipse arc.
            /// </summary>
            public const int cdrArc = 1;
            /// <summary>
            /// Pie slice.
            /// </summary>
            public const int cdrPie = 2;
        }

        /// <summary>
        /// Specifies envelope mapping mode.
        /// </summary>
        public static class cdrEnvelopeCopyMode
        {
            /// <summary>
            /// Original envelope shape.
            /// </summary>
            public const int cdrEnvelopeUseOriginal = 0;
            /// <summary>
            /// Center the envelope shape around object on each axis.
            /// </summary>
            public const int cdrEnvelopeCenter = 1;
            /// <summary>
            /// Stretch the envelope shape to fit the object's bounding box.
            /// </summary>
            public const int cdrEnvelopeStretch = 2;
            /// <summary>
            /// Fit the envelope shape to the object's bounding box and maintain the original shape' aspect ratio.
            /// </summary>
            public const int cdrEnvelopeFit = 3;
        }

        /// <summary>
        /// Specifies mapping modes for envelope effects.
        /// </summary>
        public static class cdrEnvelopeMode
        {
            /// <summary>
            /// Horizontal.
            /// </summary>
            public const int cdrEnvelopeHorizontal = 0;
            /// <summary>
            /// Original.
            /// </summary>
            public const int cdrEnvelopeOriginal = 1;
            /// <summary>
            /// Putty.
            /// </summary>
            public const int cdrEnvelopePutty = 2;
            /// <summary>
            /// Vertical.
            /// </summary>
            public const int cdrEnvelopeVertical = 3;
        }

        /// <summary>
        /// Specifies which pages will be exported.
        /// </summary>
        public static class cdrExportRange
        {
            /// <summary>
            /// All pages in a document.
            /// </summary>
            public const int cdrAllPages = 0;
            /// <summary>
            /// Only the current page, or the active page in multi-page documents.
            /// </summary>
            public const int cdrCurrentPage = 1;
            /// <summary>
            /// Selected objects.
            /// </summary>
            public const int cdrSelection = 2;
        }

        /// <summary>
        /// Specifies how lights are positioned to create shading effects with extruded objects.
        /// </summary>
        public static class cdrExtrudeLightPosition
        {
            /// <summary>
            /// FrontTopLeft.
            /// </summary>
            public const int cdrLightFrontTopLeft = 0;
            /// <summary>
            /// FrontTop.
            /// </summary>
            public const int cdrLightFrontTop = 1;
            /// <summary>
            /// FrontTopRight.
            /// </summary>
            public const int cdrLightFrontTopRight = 2;
            /// <summary>
            /// FrontLeft.
            /// </summary>
            public const int cdrLightFrontLeft = 3;
            /// <summary>
            /// FrontCenter.
            /// </summary>
            public const int cdrLightFrontCenter = 4;
            /// <summary>
            /// FrontRight.
            /// </summary>
            public const int cdrLightFrontRight = 5;
            /// <summary>
            /// FrontBottomLeft.
            /// </summary>
            public const int cdrLightFrontBottomLeft = 6;
            /// <summary>
            /// FrontBottom.
            /// </summary>
            public const int cdrLightFrontBottom = 7;
            /// <summary>
            /// FrontBottomRight.
            /// </summary>
            public const int cdrLightFrontBottomRight = 8;
            /// <summary>
            /// BackTopLeft.
            /// </summary>
            public const int cdrLightBackTopLeft = 9;
            /// <summary>
            /// BackTop.
            /// </summary>
            public const int cdrLightBackTop = 10;
            /// <summary>
            /// BackTopRight.
            /// </summary>
            public const int cdrLightBackTopRight = 11;
            /// <summary>
            /// BackRight.
            /// </summary>
            public const int cdrLightBackRight = 14;
            /// <summary>
            /// BackBottomRight.
            /// </summary>
            public const int cdrLightBackBottomRight = 17;
        }

        /// <summary>
        /// Specifies whether to use the color of the objects or a uniform color.
        /// </summary>
        public static class cdrExtrudeShading
        {
            /// <summary>
            /// Use the color of the front of object with shading to create a realistic shading effect.
            /// </summary>
            public const int cdrExtrudeObjectFill = 0;
            /// <summary>
            /// Apply a uniform color to the extruded object.
            /// </summary>
            public const int cdrExtrudeSolidFill = 1;
            /// <summary>
            /// Use the color of the front of object with no color shading.
            /// </summary>
            public const int cdrExtrudeColorShading = 2;
        }

        /// <summary>
        /// Specifies extrusion types for extruded objects.
        /// </summary>
        public static class cdrExtrudeType
        {
            /// <summary>
            /// Small-sized image on the back.
            /// </summary>
            public const int cdrExtrudeSmallBack = 0;
            /// <summary>
            /// Small-sized image on the front.
            /// </summary>
            public const int cdrExtrudeSmallFront = 1;
            /// <summary>
            /// Large-sized image on the back.
            /// </summary>
            public const int cdrExtrudeBigBack = 2;
            /// <summary>
            /// Large-sized image on the front.
            /// </summary>
            public const int cdrExtrudeBigFront = 3;
            /// <summary>
            /// Parallel extrusion based on back objects.
            /// </summary>
            public const int cdrExtrudeBackParallel = 4;
            /// <summary>
            /// Parallel extrusion based on front objects.
            /// </summary>
            public const int cdrExtrudeFrontParallel = 5;
        }

        /// <summary>
        /// Specifies the vanishing point for extruded objects.
        /// </summary>
        public static class cdrExtrudeVPType
        {
            /// <summary>
            /// The vanishing point position is associated with the extruded shape. 
            /// </summary>
            public const int cdrVPLockedToShape = 0;
            /// <summary>
            /// The vanishing point position is associated with the document page.
            /// </summary>
            public const int cdrVPLockedToPage = 1;
            /// <summary>
            /// The vanishing point position is associated with other selected extruded objects.
            /// </summary>
            public const int cdrVPShared = 2;
        }

        /// <summary>
        /// Specifies the feather method.
        /// </summary>
        public static class cdrFeatherType
        {
            /// <summary>
            /// The inside method shrinks the object toward the center to create the feathered area.
            /// </summary>
            public const int cdrFeatherInside = 0;
            /// <summary>
            /// The middle method expands and shrinks the object evenly to create the feathered area.
            /// </summary>
            public const int cdrFeatherMiddle = 1;
            /// <summary>
            /// The outside method expands the object toward the outer path to create the feathered area.
            /// </summary>
            public const int cdrFeatherOutside = 2;
            /// <summary>
            /// The average method uses a combination of the Inside and Middle methods.
            /// </summary>
            public const int cdrFeatherAverage = 3;
            /// <summary>
            /// The gaussian blur method.
            /// </summary>
            public const int cdrFeatherGaussianBlur = 4;
        }

        /// <summary>
        /// Specifies the file version.
        /// </summary>
        public static class cdrFileVersion
        {
            /// <summary>
            /// Current version.
            /// </summary>
            public const int cdrCurrentVersion = 0;
            /// <summary>
            /// Version 5.0 (CorelDRAW 5.0).
            /// </summary>
            public const int cdrVersion5 = 5;
            /// <summary>
            /// Version 6.0 (CorelDRAW 6.0).
            /// </summary>
            public const int cdrVersion6 = 6;
            /// <summary>
            /// Version 7.0 (CorelDRAW 7.0).
            /// </summary>
            public const int cdrVersion7 = 7;
            /// <summary>
            /// Version 8.0 (CorelDRAW 8.0).
            /// </summary>
            public const int cdrVersion8 = 8;
            /// <summary>
            /// Version 9.0 (CorelDRAW 9.0).
            /// </summary>
            public const int cdrVersion9 = 9;
            /// <summary>
            /// Version 10.0 (CorelDRAW 10.0).
            /// </summary>
            public const int cdrVersion10 = 10;
            /// <summary>
            /// Version 11.0 (CorelDRAW 11.0).
            /// </summary>
            public const int cdrVersion11 = 11;
            /// <summary>
            /// Version 12.0 (CorelDRAW 12.0).
            /// </summary>
            public const int cdrVersion12 = 12;
            /// <summary>
            /// Version 13.0 (CorelDRAW 13.0).
            /// </summary>
            public const int cdrVersion13 = 13;
            /// <summary>
            /// Version 1.0 (CorelDRAW 1.0).
            /// </summary>
            public const int cdrVersion1 = 1;
            /// <summary>
            /// Version 2.0 (CorelDRAW 2.0).
            /// </summary>
            public const int cdrVersion2 = 2;
            /// <summary>
            /// Version 3.0 (CorelDRAW 3.0).
            /// </summary>
            public const int cdrVersion3 = 3;
            /// <summary>
            /// Version 4.0 (CorelDRAW 4.0).
            /// </summary>
            public const int cdrVersion4 = 4;
            /// <summary>
            /// Version 5b.
            /// </summary>
            public const int cdrVersion105 = 105;
            /// <summary>
            /// Version 7.0 (CorelDRAW 7.0 by SCT).
            /// </summary>
            public const int cdrVersion14 = 14;
            /// <summary>
            /// Version 8.0 (CorelDRAW 8.0 by SCT).
            /// </summary>
            public const int cdrVersion15 = 15;
            /// <summary>
            /// Version 9.0 (CorelDRAW 9.0 by SCT).
            /// </summary>
            public const int cdrVersion16 = 16;
            /// <summary>
            /// Version 10.0 (CorelDRAW 10.0 by SCT).
            /// </summary>
            public const int cdrVersion17 = 17;
            /// <summary>
            /// Version 11.0 (CorelDRAW 11.0 by SCT).
            /// </summary>
            public const int cdrVersion18 = 18;
            /// <summary>
            /// Version 12.0 (CorelDRAW 12.0 by SCT).
            /// </summary>
            public const int cdrVersion19 = 19;
            /// <summary>
            /// Version 13.0 (CorelDRAW 13.0 by SCT).
            /// </summary>
            public const int cdrVersion20 = 20;
            /// <summary>
            /// Version 14.0 (CorelDRAW 14.0).
            /// </summary>
            public const int cdrVersion21 = 21;
            /// <summary>
            /// Version 15.0 (CorelDRAW 15.0).
            /// </summary>
            public const int cdrVersion22 = 22;
            /// <summary>
            /// Version 16.0 (CorelDRAW 16.0).
            /// </summary>
            public const int cdrVersion23 = 23;
            /// <summary>
            /// Version 17.0 (CorelDRAW 17.0).
            /// </summary>
            public const int cdrVersion24 = 24;
            /// <summary>
            /// Version 18.0 (CorelDRAW 18.0).
            /// </summary>
            public const int cdrVersion25 = 25;
            /// <summary>
            /// Version 19.0 (CorelDRAW 19.0).
            /// </summary>
            public const int cdrVersion26 = 26;
            /// <summary>
            /// Version 20.0 (CorelDRAW 20.0).
            /// </summary>
            public const int cdrVersion27 = 27;
        }

        /// <summary>
        /// Specifies the rule of determining the interior of the shape.
        /// </summary>
        public static class cdrFillMode
        {
            /// <summary>
            /// Odd-even rule.
            /// </summary>
            public const int cdrFillAlternate = 0;
            /// <summary>
            /// Winding rule.
            /// </summary>
            public const int cdrFillWinding = 1;
        }

        /// <summary>
        /// Defines the type of fill style.
        /// </summary>
        public static class cdrFillStyleType
        {
            /// <summary>
            /// Specifies no fill style.
            /// </summary>
            public const int cdrNoFillStyle = 0;
            /// <summary>
            /// Specifies uniform fill style.
            /// </summary>
            public const int cdrUniformFillStyle = 1;
            /// <summary>
            /// Specifies fountain fill style.
            /// </summary>
            public const int cdrFountainFillStyle = 2;
            /// <summary>
            /// Specifies PostScript fill style.
            /// </summary>
            public const int cdrPostscriptFillStyle = 3;
            /// <summary>
            /// Specifies two-color pattern fill style.
            /// </summary>
            public const int cdrTwoColorPatternFillStyle = 4;
            /// <summary>
            /// Specifies bitmap pattern fill style.
            /// </summary>
            public const int cdrBitmapPatternFillStyle = 6;
            /// <summary>
            /// Specifies texture fill style.
            /// </summary>
            public const int cdrTextureFillStyle = 8;
            /// <summary>
            /// Specifies full-color pattern fill style.
            /// </summary>
            public const int cdrFullColorPatternFillStyle = 9;
            /// <summary>
            /// Specifies hatch fill style.
            /// </summary>
            public const int cdrHatchFillStyle = 10;
        }

        /// <summary>
        /// Specifies the fill type.
        /// </summary>
        public static class cdrFillType
        {
            /// <summary>
            /// Specifies no fill type.
            /// </summary>
            public const int cdrNoFill = 0;
            /// <summary>
            /// Specifies uniform fill type.
            /// </summary>
            public const int cdrUniformFill = 1;
            /// <summary>
            /// Specifies fountain fill type.
            /// </summary>
            public const int cdrFountainFill = 2;
            /// <summary>
            /// Specifies PostScript fill type.
            /// </summary>
            public const int cdrPostscriptFill = 3;
            /// <summary>
            /// Specifies texture fill type.
            /// </summary>
            public const int cdrTextureFill = 8;
            /// <summary>
            /// Specifies pattern fill type.
            /// </summary>
            public const int cdrPatternFill = 9;
            /// <summary>
            /// Specifies hatch fill type.
            /// </summary>
            public const int cdrHatchFill = 10;
        }

        /// <summary>
        /// These constants specify the file filter type in use.
        /// </summary>
        public static class cdrFilter
        {
            /// <summary>
            /// Specifies automatic detection of input format.
            /// </summary>
            public const int cdrAutoSense = 0;
            /// <summary>
            /// 3DMF.
            /// </summary>
            public const int cdr3DMF = 1559;
            /// <summary>
            /// Adobe Illustrator 3 - 8.
            /// </summary>
            public const int cdrAI = 1305;
            /// <summary>
            /// Adobe Illustrator File Format 9 and CS.
            /// </summary>
            public const int cdrAI9 = 1333;
            /// <summary>
            /// Adobe Illustrator Type 1 Font.
            /// </summary>
            public const int cdrAT1 = 1303;
            /// <summary>
            /// Audio Video Interleave.
            /// </summary>
            public const int cdrAVI = 1536;
            /// <summary>
            /// BMP.
            /// </summary>
            public const int cdrBMP = 769;
            /// <summary>
            /// Calamus.
            /// </summary>
            public const int cdrCAL = 800;
            /// <summary>
            /// Corel DRAW!.
            /// </summary>
            public const int cdrCDR = 1795;
            /// <summary>
            /// Corel DRAW TEXT.
            /// </summary>
            public const int cdrCDT = 1800;
            /// <summary>
            /// Corel Graphics Media Pack.
            /// </summary>
            public const int cdrCDX = 1796;
            /// <summary>
            /// CGM Export filter.
            /// </summary>
            public const int cdrCGM = 1280;
            /// <summary>
            /// Corel Clipart file, a text file with a list of .CDR or .EPS files.
            /// </summary>
            public const int cdrCLK = 1802;
            /// <summary>
            /// CorelMOVE version 5.XX autodetect, export.
            /// </summary>
            public const int cdrCMX5 = 1794;
            /// <summary>
            /// CorelMOVE version 6.XX autodetect, export.
            /// </summary>
            public const int cdrCMX6 = 1793;
            /// <summary>
            /// Corel Photopaint.
            /// </summary>
            public const int cdrCPT = 1808;
            /// <summary>
            /// Corel Photopaint 10.
            /// </summary>
            public const int cdrCPT10 = 1808;
            /// <summary>
            /// Corel Photopaint 11. Identical to Version 10.
            /// </summary>
            public const int cdrCPT11 = 1808;
            /// <summary>
            /// Corel Photopaint 8.
            /// </summary>
            public const int cdrCPT8 = 1799;
            /// <summary>
            /// Corel Photopaint 9. Identical to Version 10.
            /// </summary>
            public const int cdrCPT9 = 1808;
            /// <summary>
            /// Corel Graphics Media Pack.
            /// </summary>
            public const int cdrCPX = 1797;
            /// <summary>
            /// CUR.
            /// </summary>
            public const int cdrCUR = 785;
            /// <summary>
            /// Document Communications Structure.
            /// </summary>
            public const int cdrDCS = 801;
            /// <summary>
            /// Microsoft Word 6, Word 7.
            /// </summary>
            public const int cdrDOC = 2068;
            /// <summary>
            /// CorelFLOW DRW.
            /// </summary>
            public const int cdrDRW = 1339;
            /// <summary>
            /// CorelFLOW DSF.
            /// </summary>
            public const int cdrDSF = 1339;
            /// <summary>
            /// AutoCAD 2.5 - AutoCAD 14.
            /// </summary>
            public const int cdrDWG = 1328;
            /// <summary>
            /// DXF.
            /// </summary>
            public const int cdrDXF = 1296;
            /// <summary>
            /// Window Enhanced Meta File.
            /// </summary>
            public const int cdrEMF = 1300;
            /// <summary>
            /// EPS.
            /// </summary>
            public const int cdrEPS = 1289;
            /// <summary>
            /// EPS with embedded bitmaps.
            /// </summary>
            public const int cdrEPSPhotoPaint = 804;
            /// <summary>
            /// Executable (filter requires Windows NT).
            /// </summary>
            public const int cdrEXE = 786;
            /// <summary>
            /// FH.
            /// </summary>
            public const int cdrFH = 1344;
            /// <summary>
            /// FastCAD.
            /// </summary>
            public const int cdrFMV = 1329;
            /// <summary>
            /// FPX.
            /// </summary>
            public const int cdrFPX = 806;
            /// <summary>
            /// GEM.
            /// </summary>
            public const int cdrGEM = 1284;
            /// <summary>
            /// GIF vector import with rasterized text.
            /// </summary>
            public const int cdrGIF = 773;
            /// <summary>
            /// animagic* *GIF89a 1.0 Export.
            /// </summary>
            public const int cdrGIFAnimation = 1558;
            /// <summary>
            /// HPGL 6 pen.
            /// </summary>
            public const int cdrHPGL = 1281;
            /// <summary>
            /// HTML In graphic format GIF or PNG.
            /// </summary>
            public const int cdrHTML = 1557;
            /// <summary>
            /// Windows Icon format.
            /// </summary>
            public const int cdrICO = 784;
            /// <summary>
            /// IMG.
            /// </summary>
            public const int cdrIMG = 787;
            /// <summary>
            /// JP2.
            /// </summary>
            public const int cdrJP2 = 820;
            /// <summary>
            /// JP2 code-stream.
            /// </summary>
            public const int cdrJPC = 821;
            /// <summary>
            /// JPEG.
            /// </summary>
            public const int cdrJPEG = 774;
            /// <summary>
            /// JPEG 2000.
            /// </summary>
            public const int cdrJPG2000Import = 818;
            /// <summary>
            /// Macintosh Pict.
            /// </summary>
            public const int cdrMAC = 791;
            /// <summary>
            /// Word for Macintosh.
            /// </summary>
            public const int cdrMacWord5 = 2052;
            /// <summary>
            /// MET.
            /// </summary>
            public const int cdrMET = 1291;
            /// <summary>
            /// Framemaker.
            /// </summary>
            public const int cdrMIF = 2165;
            /// <summary>
            /// NAP.
            /// </summary>
            public const int cdrNAP = 1292;
            /// <summary>
            /// OS/2 (no OLE).
            /// </summary>
            public const int cdrOS2BMP = 792;
            /// <summary>
            /// Corel PowerLINE.
            /// </summary>
            public const int cdrPAT = 1801;
            /// <summary>
            /// PCD.
            /// </summary>
            public const int cdrPCD = 775;
            /// <summary>
            /// PCX.
            /// </summary>
            public const int cdrPCX = 770;
            /// <summary>
            /// PDF import with extension.
            /// </summary>
            public const int cdrPDF = 1333;
            /// <summary>
            /// Lotus Pic.
            /// </summary>
            public const int cdrPIC = 1334;
            /// <summary>
            /// Macintosh PICT 128+.
            /// </summary>
            public const int cdrPICT = 1293;
            /// <summary>
            /// HPGL Plotter File (version 6).
            /// </summary>
            public const int cdrPLT = 1281;
            /// <summary>
            /// Portable Network Graphics Format.
            /// </summary>
            public const int cdrPNG = 802;
            /// <summary>
            /// Corel PHOTO-PAINT 4, CorelTRACE Export.
            /// </summary>
            public const int cdrPP4 = 789;
            /// <summary>
            /// Corel PHOTO-PAINT 5, CorelDRAW 5.
            /// </summary>
            public const int cdrPP5 = 803;
            /// <summary>
            /// Photo Paint Format.
            /// </summary>
            public const int cdrPPF = 819;
            /// <summary>
            /// PowerPoint 97/2000.
            /// </summary>
            public const int cdrPPT = 1548;
            /// <summary>
            /// Adobe Photoshop.
            /// </summary>
            public const int cdrPSD = 788;
            /// <summary>
            /// PostScript File.
            /// </summary>
            public const int cdrPSEncapsulated = 1289;
            /// <summary>
            /// PostScript Interpreted.
            /// </summary>
            public const int cdrPSInterpreted = 1290;
            /// <summary>
            /// Quick Time.
            /// </summary>
            public const int cdrQTM = 1542;
            /// <summary>
            /// QuickTime Virtual Reality.
            /// </summary>
            public const int cdrQTVR = 1560;
            /// <summary>
            /// Quattro-Pro.
            /// </summary>
            public const int cdrQuattroPro = 2067;
            /// <summary>
            /// RIFF.
            /// </summary>
            public const int cdrRIFF = 807;
            /// <summary>
            /// RTF.
            /// </summary>
            public const int cdrRTF = 2053;
            /// <summary>
            /// AmiPro.
            /// </summary>
            public const int cdrSAM = 2063;
            /// <summary>
            /// SCITEX CT.
            /// </summary>
            public const int cdrSCT = 776;
            /// <summary>
            /// Showpartner.
            /// </summary>
            public const int cdrSHW = 1806;
            /// <summary>
            /// Scalable Vector Graphics.
            /// </summary>
            public const int cdrSVG = 1345;
            /// <summary>
            /// Scalable Vector Graphics Compressed.
            /// </summary>
            public const int cdrSVGZ = 1347;
            /// <summary>
            /// Macromedia Flash.
            /// </summary>
            public const int cdrSWF = 1343;
            /// <summary>
            /// Targa.
            /// </summary>
            public const int cdrTGA = 771;
            /// <summary>
            /// TIFF.
            /// </summary>
            public const int cdrTIFF = 772;
            /// <summary>
            /// TTF files.
            /// </summary>
            public const int cdrTTF = 1302;
            /// <summary>
            /// Unicode / ASCII text.
            /// </summary>
            public const int cdrTXT = 2048;
            /// <summary>
            /// CorelFLOW version 7.00 VSD.
            /// </summary>
            public const int cdrVSD = 1315;
            /// <summary>
            /// Windows Cursor format (same file format as CUR).
            /// </summary>
            public const int cdrWI = 793;
            /// <summary>
            /// Lotus Work Sheet for DOS - formats supported: v1, v5, v6, 98, mu.
            /// </summary>
            public const int cdrWKS = 2066;
            /// <summary>
            /// Windows Metafile Format.
            /// </summary>
            public const int cdrWMF = 1294;
            /// <summary>
            /// Word 2.0.
            /// </summary>
            public const int cdrWord2 = 2050;
            /// <summary>
            /// Word 5,5, 6.0 and 7.0.
            /// </summary>
            public const int cdrWord55 = 2051;
            /// <summary>
            /// Word 95.
            /// </summary>
            public const int cdrWord95 = 2049;
            /// <summary>
            /// Word 2000 (Supports Word 97, 98, 2000, XP and 2003.
            /// </summary>
            public const int cdrWord2000 = 2068;
            /// <summary>
            /// The WordPerfect 4.1 / 4.2.
            /// </summary>
            public const int cdrWP4 = 2058;
            /// <summary>
            /// The WordPerfect 5.0.
            /// </summary>
            public const int cdrWP50 = 2057;
            /// <summary>
            /// The WordPerfect 5.1 / 5.2.
            /// </summary>
            public const int cdrWP51 = 2056;
            /// <summary>
            /// The WordPerfect 9 / X3.
            /// </summary>
            public const int cdrWP9 = 2055;
            /// <summary>
            /// The WordPerfect 3.0 for Windows 3.1.
            /// </summary>
            public const int cdrWPD = 2055;
            /// <summary>
            /// The WordPerfect Graphic.
            /// </summary>
            public const int cdrWPG = 1287;
            /// <summary>
            /// Framemaker.
            /// </summary>
            public const int cdrWPM = 2166;
            /// <summary>
            /// Ami Pro V4.0.
            /// </summary>
            public const int cdrWS4 = 2164;
            /// <summary>
            /// Ami Pro V6.0.
            /// </summary>
            public const int cdrWS6 = 2163;
            /// <summary>
            /// The WordStar 7.0.
            /// </summary>
            public const int cdrWS7 = 2060;
            /// <summary>
            /// The WordStar2000.
            /// </summary>
            public const int cdrWS2000 = 2061;
            /// <summary>
            /// The WordStar2000.
            /// </summary>
            public const int cdrWSD = 2061;
            /// <summary>
            /// The WordPerfect 1.0.
            /// </summary>
            public const int cdrWSW = 2059;
            /// <summary>
            /// Windows enhanced metafile.
            /// </summary>
            public const int cdrWVL = 793;
            /// <summary>
            /// XCF.
            /// </summary>
            public const int cdrXCF = 816;
            /// <summary>
            /// Excel.
            /// </summary>
            public const int cdrXLS = 2064;
            /// <summary>
            /// XPM.
            /// </summary>
            public const int cdrXPM = 809;
            /// <summary>
            /// X/Y lists.
            /// </summary>
            public const int cdrXY = 2062;
            /// <summary>
            /// Corel Graphics Compressed Library.
            /// </summary>
            public const int cdrCSL = 1810;
            /// <summary>
            /// Corel PHOTO-PAINT 6.
            /// </summary>
            public const int cdrDES = 1805;
            /// <summary>
            /// Corel PHOTO-PAINT Plus.
            /// </summary>
            public const int cdrPSP = 822;
            /// <summary>
            /// Camera Raw Image.
            /// </summary>
            public const int cdrRAW = 823;
            /// <summary>
            /// CorelDRAW Graphics Compressed Document.
            /// </summary>
            public const int cdrCGZ = 2315;
            /// <summary>
            /// CorelMOVE version 6.XX autodetect, export.
            /// </summary>
            public const int cdrCMX64 = 1811;
            /// <summary>
            /// Text in Microsoft® Publisher.
            /// </summary>
            public const int cdrPUB = 1349;
            /// <summary>
            /// High Efficiency Image Format.
            /// </summary>
            public const int cdrHEIF = 824;
            /// <summary>
            /// WebP.
            /// </summary>
            public const int cdrWEBP = 825;
        }

        /// <summary>
        /// Specifies how a shape changes when fitted to a path.
        /// </summary>
        public static class cdrFittedOrientation
        {
            /// <summary>
            /// The shape is rotated so it is always perpendicular to the path.
            /// </summary>
            public const int cdrRotateOrientation = 0;
            /// <summary>
            /// The shape is skewed vertically to form to the path.
            /// </summary>
            public const int cdrVerticalSkewOrientation = 1;
            /// <summary>
            /// The shape is skewed horizontally to form to the path.
            /// </summary>
            public const int cdrHorizontalSkewOrientation = 2;
            /// <summary>
            /// The shape is always oriented vertically along the path.
            /// </summary>
            public const int cdrUprightOrientation = 3;
            /// <summary>
            /// The shape remains completely straight in the path.
            /// </summary>
            public const int cdrTransformOrientation = 4;
        }

        /// <summary>
        /// Specifies where a shape is placed in relation to the fit path.
        /// </summary>
        public static class cdrFittedPlacement
        {
            /// <summary>
            /// The left side of the shape touches the path.
            /// </summary>
            public const int cdrLeftPlacement = 0;
            /// <summary>
            /// The right side of the text touches the path.
            /// </summary>
            public const int cdrRightPlacement = 1;
            /// <summary>
            /// The center of the shape touches the path.
            /// </summary>
            public const int cdrCenterPlacement = 2;
        }

        /// <summary>
        /// Specifies which quadrant the fitted shape is authored against.
        /// </summary>
        public static class cdrFittedQuadrant
        {
            /// <summary>
            /// The left quadrant.
            /// </summary>
            public const int cdrLeftQuadrant = 0;
            /// <summary>
            /// The right quadrant.
            /// </summary>
            public const int cdrRightQuadrant = 1;
            /// <summary>
            /// The top quadrant.
            /// </summary>
            public const int cdrTopQuadrant = 2;
            /// <summary>
            /// The bottom quadrant.
            /// </summary>
            public const int cdrBottomQuadrant = 3;
        }

        /// <summary>
        /// Specifies how a fitted shape is placed vertically in relation to a fit path.
        /// </summary>
        public static class cdrFittedVertPlacement
        {
            /// <summary>
            /// Custom vertical placement.
            /// </summary>
            public const int cdrCustomVertPlacement = 0;
            /// <summary>
            /// The baseline of the shape touches the path.
            /// </summary>
            public const int cdrBaselineVertPlacement = 1;
            /// <summary>
            /// The ascender height of the shape touches the path.
            /// </summary>
            public const int cdrAscenderVertPlacement = 2;
            /// <summary>
            /// The descender height of the shape touches the path.
            /// </summary>
            public const int cdrDescenderVertPlacement = 3;
            /// <summary>
            /// Vertically centered, the center of the shape touches the path.
            /// </summary>
            public const int cdrCenterVertPlacement = 4;
        }

        /// <summary>
        /// Specifies the axis to be used when flipping a shape.
        /// </summary>
        public static class cdrFlipAxes
        {
            /// <summary>
            /// Horizontal.
            /// </summary>
            public const int cdrFlipHorizontal = 1;
            /// <summary>
            /// Vertical.
            /// </summary>
            public const int cdrFlipVertical = 2;
            /// <summary>
            /// Both.
            /// </summary>
            public const int cdrFlipBoth = 3;
        }

        /// <summary>
        /// Specifies the character case of a text range independent from the contents.
        /// </summary>
        public static class cdrFontCase
        {
            /// <summary>
            /// Normal.
            /// </summary>
            public const int cdrNormalFontCase = 0;
            /// <summary>
            /// SmallCaps.
            /// </summary>
            public const int cdrSmallCapsFontCase = 1;
            /// <summary>
            /// AllCaps.
            /// </summary>
            public const int cdrAllCapsFontCase = 2;
            /// <summary>
            /// Mixed.
            /// </summary>
            public const int cdrMixedFontCase = 3;
        }

        /// <summary>
        /// Specifies the underline and strikethrough type used in the underline and strikethrough style.
        /// </summary>
        public static class cdrFontLine
        {
            /// <summary>
            /// None.
            /// </summary>
            public const int cdrNoFontLine = 0;
            /// <summary>
            /// Single thin.
            /// </summary>
            public const int cdrSingleThinFontLine = 1;
            /// <summary>
            /// Single thin word.
            /// </summary>
            public const int cdrSingleThinWordFontLine = 2;
            /// <summary>
            /// Single thick.
            /// </summary>
            public const int cdrSingleThickFontLine = 3;
            /// <summary>
            /// Single thick word.
            /// </summary>
            public const int cdrSingleThickWordFontLine = 4;
            /// <summary>
            /// Double thin.
            /// </summary>
            public const int cdrDoubleThinFontLine = 5;
            /// <summary>
            /// Double thin word.
            /// </summary>
            public const int cdrDoubleThinWordFontLine = 6;
            /// <summary>
            /// Mixed.
            /// </summary>
            public const int cdrMixedFontLine = 7;
        }

        /// <summary>
        /// Specifies the vertical placement of a text range with respect to the baseline.
        /// </summary>
        public static class cdrFontPosition
        {
            /// <summary>
            /// Normal.
            /// </summary>
            public const int cdrNormalFontPosition = 0;
            /// <summary>
            /// Subscript.
            /// </summary>
            public const int cdrSubscriptFontPosition = 1;
            /// <summary>
            /// Superscript.
            /// </summary>
            public const int cdrSuperscriptFontPosition = 2;
            /// <summary>
            /// Mixed.
            /// </summary>
            public const int cdrMixedFontPosition = 3;
        }

        /// <summary>
        /// Specifies the style of a font.
        /// </summary>
        public static class cdrFontStyle
        {
            /// <summary>
            /// Regular font style.
            /// </summary>
            public const int cdrNormalFontStyle = 0;
            /// <summary>
            /// Bold font style.
            /// </summary>
            public const int cdrBoldFontStyle = 1;
            /// <summary>
            /// Italic font style.
            /// </summary>
            public const int cdrItalicFontStyle = 2;
            /// <summary>
            /// Bold Italic font style.
            /// </summary>
            public const int cdrBoldItalicFontStyle = 3;
            /// <summary>
            /// Thin font style.
            /// </summary>
            public const int cdrThinFontStyle = 4;
            /// <summary>
            /// Thin Italic font style.
            /// </summary>
            public const int cdrThinItalicFontStyle = 5;
            /// <summary>
            /// ExtraLight font style.
            /// </summary>
            public const int cdrExtraLightFontStyle = 6;
            /// <summary>
            /// ExtraLight Italic font style.
            /// </summary>
            public const int cdrExtraLightItalicFontStyle = 7;
            /// <summary>
            /// Medium font style.
            /// </summary>
            public const int cdrMediumFontStyle = 8;
            /// <summary>
            /// Medium Italic font style.
            /// </summary>
            public const int cdrMediumItalicFontStyle = 9;
            /// <summary>
            /// SemiBold font style.
            /// </summary>
            public const int cdrSemiBoldFontStyle = 10;
            /// <summary>
            /// SemiBold Italic font style.
            /// </summary>
            public const int cdrSemiBoldItalicFontStyle = 11;
            /// <summary>
            /// ExtraBold font style.
            /// </summary>
            public const int cdrExtraBoldFontStyle = 12;
            /// <summary>
            /// ExtraBold Italic font style.
            /// </summary>
            public const int cdrExtraBoldItalicFontStyle = 13;
            /// <summary>
            /// Heavy font style.
            /// </summary>
            public const int cdrHeavyFontStyle = 14;
            /// <summary>
            /// Heavy Italic font style.
            /// </summary>
            public const int cdrHeavyItalicFontStyle = 15;
            /// <summary>
            /// Mixed.
            /// </summary>
            public const int cdrMixedFontStyle = 16;
            /// <summary>
            /// Light font style.
            /// </summary>
            public const int cdrLightFontStyle = 17;
            /// <summary>
            /// Light Italic font style.
            /// </summary>
            public const int cdrLightItalicFontStyle = 18;
        }

        /// <summary>
        /// Specifies the type of blend to apply in a fountain fill.
        /// </summary>
        public static class cdrFountainFillBlendType
        {
            /// <summary>
            /// Specifies a direct blend - from start color to end color and linearly through to opacity. Direct is the default blend.
            /// </summary>
            public const int cdrDirectFountainFillBlend = 0;
            /// <summary>
            /// Specifies a clockwise rainbow blend - from start color through the color wheel to the end color.
            /// </summary>
            public const int cdrRainbowCWFountainFillBlend = 1;
            /// <summary>
            /// Specifies a counter-clockwise rainbow blend - from start color through the color wheel to the end color.
            /// </summary>
            public const int cdrRainbowCCWFountainFillBlend = 2;
            /// <summary>
            /// Specifies a custom blend from the start color to the end color.
            /// </summary>
            public const int cdrCustomFountainFillBlend = 3;
        }

        /// <summary>
        /// Specifies the spread method of fountain fill.
        /// </summary>
        public static class cdrFountainFillSpreadMethod
        {
            /// <summary>
            /// Specifies the starting and ending colors of fountain fill used as the spreading colors.
            /// </summary>
            public const int cdrFountainFillSpreadMethodPad = 0;
            /// <summary>
            /// Specifies the fountain fill is spread by reflecting the starting and ending colors.
            /// </summary>
            public const int cdrFountainFillSpreadMethodReflect = 1;
            /// <summary>
            /// Specifies the fountain fill is spread by repeating the starting and ending colors.
            /// </summary>
            public const int cdrFountainFillSpreadMethodRepeat = 2;
        }

        /// <summary>
        /// Specifies the type of fountain fill.
        /// </summary>
        public static class cdrFountainFillType
        {
            /// <summary>
            /// Specifies a linear fill type.
            /// </summary>
            public const int cdrLinearFountainFill = 1;
            /// <summary>
            /// Specifies a radial fill type.
            /// </summary>
            public const int cdrRadialFountainFill = 2;
            /// <summary>
            /// Specifies a conical fill type.
            /// </summary>
            public const int cdrConicalFountainFill = 3;
            /// <summary>
            /// Specifies a squared fill type.
            /// </summary>
            public const int cdrSquareFountainFill = 4;
        }

        /// <summary>
        /// Specifies a grid type.
        /// </summary>
        public static class cdrGridType
        {
            /// <summary>
            /// Specifies a dot grid.
            /// </summary>
            public const int cdrGridDot = 0;
            /// <summary>
            /// Specifies a line grid.
            /// </summary>
            public const int cdrGridLine = 1;
        }

        /// <summary>
        /// Specifies whether to display horizontal or vertical guidelines.
        /// </summary>
        public static class cdrGuideType
        {
            /// <summary>
            /// all guides: only for method ClearGuides, RemoveGuide.
            /// </summary>
            public const int cdrAllGuides = -1;
            /// <summary>
            /// Specifies horizontal guidelines.
            /// </summary>
            public const int cdrHorizontalGuide = 0;
            /// <summary>
            /// Specifies vertical guidelines.
            /// </summary>
            public const int cdrVerticalGuide = 1;
            /// <summary>
            /// Specifies slanted guidelines.
            /// </summary>
            public const int cdrSlantedGuide = 2;
        }

        /// <summary>
        /// Specifies halftone screen types.
        /// </summary>
        public static class cdrHalftoneType
        {
            /// <summary>
            /// Square.
            /// </summary>
            public const int cdrHalftoneSquare = 0;
            /// <summary>
            /// Round.
            /// </summary>
            public const int cdrHalftoneRound = 1;
            /// <summary>
            /// Line.
            /// </summary>
            public const int cdrHalftoneLine = 2;
            /// <summary>
            /// Cross.
            /// </summary>
            public const int cdrHalftoneCross = 3;
            /// <summary>
            /// Fixed 4x4.
            /// </summary>
            public const int cdrHalftoneFixed4x4 = 4;
            /// <summary>
            /// Fixed 8x8.
            /// </summary>
            public const int cdrHalftoneFixed8x8 = 5;
        }

        /// <summary>
        /// Specifies the image mode of a bitmap.
        /// </summary>
        public static class cdrImageMode
        {
            /// <summary>
            /// Specifies a black and white mode.
            /// </summary>
            public const int cdrImageBlackWhite = 0;
            /// <summary>
            /// Specifies a grayscale 16-color mode.
            /// </summary>
            public const int cdrImageGrayscale16 = 1;
            /// <summary>
            /// Specifies a grayscale color mode.
            /// </summary>
            public const int cdrImageGrayscale = 2;
            /// <summary>
            /// Specifies a paletted color mode.
            /// </summary>
            public const int cdrImagePaletted = 3;
            /// <summary>
            /// Specifies an RGB color mode.
            /// </summary>
            public const int cdrImageRGB = 4;
            /// <summary>
            /// Specifies a CMYK color mode.
            /// </summary>
            public const int cdrImageCMYK = 5;
            /// <summary>
            /// Specifies a duotone color mode.
            /// </summary>
            public const int cdrImageDuotone = 6;
            /// <summary>
            /// Specifies a LAB color mode.
            /// </summary>
            public const int cdrImageLAB = 7;
            /// <summary>
            /// Specifies an RGB 48-bit color mode.
            /// </summary>
            public const int cdrImageRGB48 = 8;
            /// <summary>
            /// Specifies a multi-channel color mode.
            /// </summary>
            public const int cdrImageMultiChannel = 9;
        }

        /// <summary>
        /// Specifies the color palette type to apply in a paletted bitmap.
        /// </summary>
        public static class cdrImagePaletteType
        {
            /// <summary>
            /// Uniform.
            /// </summary>
            public const int cdrPaletteUniform = 0;
            /// <summary>
            /// Standard VGA.
            /// </summary>
            public const int cdrPaletteStdVGA = 1;
            /// <summary>
            /// Adaptive.
            /// </summary>
            public const int cdrPaletteAdaptive = 2;
            /// <summary>
            /// Optimized.
            /// </summary>
            public const int cdrPaletteOptimized = 3;
            /// <summary>
            /// Blackbody.
            /// </summary>
            public const int cdrPaletteBlackBody = 4;
            /// <summary>
            /// Grayscale.
            /// </summary>
            public const int cdrPaletteGrayscale = 5;
            /// <summary>
            /// System.
            /// </summary>
            public const int cdrPaletteSystem = 6;
            /// <summary>
            /// Microsoft Internet Explorer.
            /// </summary>
            public const int cdrPaletteIE = 7;
            /// <summary>
            /// Netscape Navigator.
            /// </summary>
            public const int cdrPaletteNetscape = 8;
            /// <summary>
            /// Custom loaded palette.
            /// </summary>
            public const int cdrPaletteCustom = 9;
        }

        /// <summary>
        /// Specifies an image type.
        /// </summary>
        public static class cdrImageType
        {
            /// <summary>
            /// Specifies a black and white color image type.
            /// </summary>
            public const int cdrBlackAndWhiteImage = 0;
            /// <summary>
            /// Specifies a 16-color image type.
            /// </summary>
            public const int cdr16ColorsImage = 1;
            /// <summary>
            /// Specifies a grayscale color image type.
            /// </summary>
            public const int cdrGrayscaleImage = 2;
            /// <summary>
            /// Specifies an paletted color image type.
            /// </summary>
            public const int cdrPalettedImage = 3;
            /// <summary>
            /// Specifies an RGB color image type.
            /// </summary>
            public const int cdrRGBColorImage = 4;
            /// <summary>
            /// Specifies an CMYK color image type.
            /// </summary>
            public const int cdrCMYKColorImage = 5;
            /// <summary>
            /// Specifies a duotone color image type.
            /// </summary>
            public const int cdrDuotoneImage = 6;
            /// <summary>
            /// Specifies a LAB color image type.
            /// </summary>
            public const int cdrLABImage = 7;
            /// <summary>
            /// Specifies a multi-channel cmyk color image type.
            /// </summary>
            public const int cdrCMYKMultiChannelImage = 8;
            /// <summary>
            /// Specifies a multi-channel rgb color image type.
            /// </summary>
            public const int cdrRGBMultiChannelImage = 9;
            /// <summary>
            /// Specifies a multi-channel spot color image type.
            /// </summary>
            public const int cdrSpotMultiChannelImage = 10;
        }

        /// <summary>
        /// Specifies the placement mode for pasting or importing images within an artistic media group.
        /// </summary>
        public static class cdrImportMode
        {
            /// <summary>
            /// Import the whole image.
            /// </summary>
            public const int cdrImportFull = 0;
            /// <summary>
            /// Crop the image (from the top-left corner) if the image is larger than the group it will be placed into.
            /// </summary>
            public const int cdrImportCrop = 1;
            /// <summary>
            /// Resample the image to fit within the space available in the group it will be placed into.
            /// </summary>
            public const int cdrImportResample = 2;
        }

        /// <summary>
        /// Specifies the outline of cells to imported.
        /// </summary>
        public static class cdrImportTableOutline
        {
            /// <summary>
            /// No outline of the table or of the cells.
            /// </summary>
            public const int cdrImportNoOutline = 0;
            /// <summary>
            /// Outline only applies to the table.
            /// </summary>
            public const int cdrImportTableOnly = 1;
            /// <summary>
            /// Outline only applies to the cells.
            /// </summary>
            public const int cdrImportCellsOnly = 2;
            /// <summary>
            /// Outline applies to both the table and cells.
            /// </summary>
            public const int cdrImportTableAndCells = 3;
        }
    }
}

using Avalonia.Controls;
using System;
using System.Collections.Generic;
using Avalonia.Media;
using static AvalonPellaTro.Libs.StaticMath8Stars;
using Avalonia.Controls.Shapes;
using System.Threading.Tasks;
using AvalonPellaTro.Libs;

namespace AvalonPellaTro.PRG
{
    /// <summary>
    /// Draws the board onto one Canvas. Every full redraw clears all canvas children first, so
    /// anything drawn before the last DrawMainBoard call is lost.
    /// </summary>
    internal class GBoard
    {
        //Šī ir klase ko izmanto, lai zīmētu galda monitorā figūras un zīmes.
        //Klasē tiek apstrādāti galvenokārt Visual skatiņas objekti, turklāt pa bāzes Canvase.
        private readonly Canvas canvas;
           
        //Rezervētās kvadrātu koordinātes, tiek izmantotas, lai uzzīmētu spēles galdā norādītus rezervētos kvadratiņus (pēc to krāsas).
        private int[,] protectedSquares = new int[,]{
            {0,0},{0,1},{0,8},{0,9},{1,0},
            {1,9},{8,0},{8,9}, {9,0},{9,1},{9,8},{9,9}
        };
        private double margin = 50; //Sākotnējā distance no Canvas līdz Board sāniem, ekrāna pikseļos.
        private double boardEdgeMargin = 20; //Rāmis, ap galda laukumu, pēc default 20 pikseļi.
        private int boardColumns = 10; //Šobrīd tiek izmantots tikai 10x10 laukums, tiek turēts mainīgajā, ja jāmaina izmērs.

        //Brushes priekš zīmēšanas.
        private Brush boardBrush = new SolidColorBrush(Avalonia.Media.Colors.LightGreen, 1);
        private Brush brushEdge = new SolidColorBrush(Avalonia.Media.Color.FromRgb(255,0,0), 1);
        private Brush protectedSquareBrush = new SolidColorBrush(Avalonia.Media.Color.FromRgb(100, 150, 0), 1);
        private Brush whiteFigBrush = new SolidColorBrush(Avalonia.Media.Color.FromRgb(255,255,255), 1);
        private Brush blackFigBrush = new SolidColorBrush(Avalonia.Media.Color.FromRgb(0,0,0), 1);
        private Brush lastMoveBrush = new SolidColorBrush(Avalonia.Media.Color.FromRgb(0,0,255), 1);

        
        public bool AnimationIsRunning = false;
        
        //Pēdējais spēlētais gājiens, tā koordinātes tiek izmantotas, lai uzzīmētu pēdējā gājiena atzīmi.
        private int[] LastMove = null;
        
        //Kopējais animācijas kadru skaits. Jo šis lielāks, jo kustība iznāk gludāka (bet lēnāka).
        private int animPhasesTotal = 20; 

        private Progress<AnimInfo> progressAnimation; 

        /// <summary>
        /// Holds one frame's data that is passed from the pool thread to the UI thread.
        /// </summary>
        private class AnimInfo
        {
            public int AnimPhase { get; set; } //Animācijas fāze, pēc kuras aprēķina figūras izmēru.
            public List<int[]> AnimFigureList { get; set; } //Saraksts ar to figūru koordinātēm, kuras jāanimē.
            public int[] lastMove { get; set; } //Pēdējais gājiens, pēc tā krāsas nosaka animācijas sākuma un beigu krāsu.
            public byte[] NewPosition { get; set; } //Jaunās pozīcijas statuss.
            public AnimInfo(int AnimPhase, List<int[]> AnimFigureList, int[] lastMove, byte[] NewPosition)
            {
                this.AnimPhase = AnimPhase;
                this.AnimFigureList = AnimFigureList;
                this.lastMove = lastMove;
                this.NewPosition = NewPosition;
            }
        }
            

        //Aplis, kas rāda, kuram (baltajam vai melnajam) ir gājiens.
        private readonly Ellipse MoveTurn;

        //Pozīcijas masīvs. Indeksi 0-99 krīt uz 10x10=100 laukumu, elements 100 norāda, kuram gājiens.
        //0=tukšs, 1=balta figūra, 2=melna figūra
        private byte[] BoardPosition;
        
        public GBoard(Canvas canvas, Ellipse moveTurn)
        {
            this.canvas = canvas;
            MoveTurn = moveTurn;
            DrawBoard();
            progressAnimation = new Progress<AnimInfo>(); 
            progressAnimation.ProgressChanged += ProgressAnimation_ProgressChanged;
            // The circle stays hidden until a position with a turn value is drawn.
            MoveTurn.IsVisible = false;
        }

        //When the ReportProgress is called in the AnimationLoop, the ProgressAnimation_ProgressChanged will 
        //call the DrawBoardAnimationFrame to update the ui current anim Frame.
        private void ProgressAnimation_ProgressChanged(object? sender, AnimInfo e)
        {
            // Progress<T> raises ProgressChanged on the synchronization context it captured when
            // it was created in the constructor. So this handler runs on the UI thread even though
            // the loop runs on a pool thread.
            DrawBoardAnimationFrame(canvas, e.lastMove, e.NewPosition, e.AnimFigureList, e.AnimPhase);
        }

        private void AnimationLoop(IProgress<AnimInfo> progressAnimation,
            int[] lastMove, byte[] NewPosition, byte[] OldPosition)
        {
            //Calculate the moved pieces (associated to the figures on the "NewPosition")
            if (lastMove == null || OldPosition== null)
            {
                // With no last move or no old position, a single frame with a null list is
                // reported. DrawBoardAnimationFrame then draws the plain board for NewPosition.
                progressAnimation.Report(new AnimInfo(0, null, null, NewPosition));
                return;
            }
            // The changed squares are computed once and shared by all frames.
            List<int[]> animFigureList = FindFiguresToAnimate(NewPosition, OldPosition);
            //Form the animation using a loop
            for (int i = 0; i < animPhasesTotal; i++)
            {
                progressAnimation.Report(new AnimInfo(i, animFigureList, lastMove, NewPosition));
                // Blocks the pool thread between frames. 20 phases x 20 ms gives roughly 0.4 s per
                // animation, plus drawing time.
                Task.Delay(20).Wait(); //Wait 20 ms to make animation slower
            }
        }

        /// <summary>
        /// Draws the board, the figures and the move turn circle for the given position.
        /// </summary>
        public void DrawPosition(byte[] Position)
        {
            // The position array is stored by reference and is also used later as the old position
            // for the next animation.
            BoardPosition = Position;
            DrawMainBoard(canvas);
            DrawBoardFigures(canvas);
            DrawMoveTurn(BoardPosition);
        }
        
        /// <summary>
        /// Draws the board, the figures and the last move mark (if there is a last move).
        /// </summary>
        internal void DrawBoard()
        {
            DrawMainBoard(canvas); //Funkcija zīmē galdu.

            DrawBoardFigures(canvas);
            // The mark is drawn last so it sits on top of the piece in that square.
            if (LastMove != null)
                DrawLastMoveMark(canvas, LastMove[0], LastMove[1]);
        }

        /// <summary>
        /// Animates the figures:
        /// 1. the figures that changed are found;
        /// 2. for N phases the changed figures are drawn flipping, the rest of the board stays static.
        /// </summary>
        public async void DrawPositionWithAnimation(byte[] Position, int[] lastMove)
        {
            // Stays true from the start of the animation until the new position is stored. Callers
            // can read it to tell whether an animation is in progress.
            AnimationIsRunning = true;
            LastMove = lastMove; 
            //Startē animāciju atsevišķā threadā.
            await Task.Run(() => AnimationLoop(progressAnimation, lastMove, Position, BoardPosition));
            // The mark is drawn after the loop because each frame clears the canvas. Drawing it
            // earlier would erase it.
            if (lastMove != null)
              DrawLastMoveMark(canvas, lastMove[0], lastMove[1]);

            // The new position becomes current only once the animation has finished.
            BoardPosition = Position;
            AnimationIsRunning = false;
            DrawMoveTurn(BoardPosition);
        }

        /// <summary>
        /// Shows a white or black circle, if it is White or Black move, otherwise hides it.
        /// </summary>
        /// <param name="Position"></param>
        internal void DrawMoveTurn(byte[] Position)
        {
            if (Position == null) return;
            // Index 100 holds whose turn it is: 1 is white, 2 is black, anything else hides the
            // circle. The array must have at least 101 elements.
            if (Position[MoveTurnIndex] == WhiteTurn)
            {
                MoveTurn.IsVisible = true;
                MoveTurn.Fill = new SolidColorBrush(Avalonia.Media.Colors.White, 1);
            }
            else if (Position[MoveTurnIndex] == BlackTurn)
            {
                MoveTurn.IsVisible = true;
                MoveTurn.Fill = new SolidColorBrush(Avalonia.Media.Colors.Black, 1);
            }
            else MoveTurn.IsVisible = false;
        }

        /// <summary>
        /// Method for drawing the board on screen from the c# Avalonia
        /// Board is always a square. Square side is the smallest from the canvas X or Y sizes
        /// calculation is done on every call
        /// </summary>
        private void DrawMainBoard(Canvas canvas)
        {
            // Every redraw starts from an empty canvas, which also removes any last move mark and
            // pieces.
            ClearBoard();
            
            double canvasWidth = canvas.Bounds.Width; 
            double canvasHeight = canvas.Bounds.Height;
            //Maksimālais garums, ko režģis var aizņemt (bez ārējā marginīša).
            double maxSquareSide = Math.Min(canvasWidth, canvasHeight) - 2 * margin; 
            //Distance no kreisās malas.
            double distanceFromLeft = (canvasWidth - maxSquareSide) / 2;
            //Distance no augšas.
            double distanceFromTop = (canvasHeight - maxSquareSide) / 2; 
            //Rāmja izmērs un koordinātes.
            double borderSide = maxSquareSide + 2 * boardEdgeMargin;
            // The red frame extends boardEdgeMargin beyond the grid on every side. For the
            // example above it is 540 px wide at (130, 30).
            double borderLeft = distanceFromLeft - boardEdgeMargin; 
            double borderTop = distanceFromTop - boardEdgeMargin;
            
            Rectangle rectBorderEdge = new Rectangle();
            rectBorderEdge.Tag = "Big";
            rectBorderEdge.Height = borderSide; rectBorderEdge.Width = borderSide;
            rectBorderEdge.Stroke = Brushes.Black;
            rectBorderEdge.StrokeThickness = 1;
            rectBorderEdge.Fill = brushEdge;
            Canvas.SetLeft(rectBorderEdge, borderLeft); //Novietojam rāmi
            Canvas.SetTop(rectBorderEdge, borderTop); //Novietojam rāmi
            canvas.Children.Add(rectBorderEdge);

            //Zīmē galveno galda laukumu.
            Rectangle mainRect = new Rectangle();
            mainRect.Tag = "Main";
            mainRect.Height = maxSquareSide;
            mainRect.Width = maxSquareSide;
            mainRect.Stroke = Brushes.Black;
            mainRect.StrokeThickness = 1;
            mainRect.Fill = boardBrush;
            Canvas.SetLeft(mainRect, distanceFromLeft); //Novietojam galdu
            Canvas.SetTop(mainRect,distanceFromTop); //Novietojam galdu
            canvas.Children.Add(mainRect);
            //Zīmē rezervētos kvadrātus.
            for (int i = 0; i < protectedSquares.GetLength(0); i++)
            {                                 
                // Reserved squares are drawn before the grid lines, so the lines stay visible over
                // them.
                DrawProtectedSquares(canvas, protectedSquares[i, 0], protectedSquares[i, 1], 
                    protectedSquareBrush, maxSquareSide, boardColumns, distanceFromLeft, distanceFromTop);
            }
            //Zīmējam galda laukumiņus.
            double kvadratinaGarums = maxSquareSide / this.boardColumns;
            //Zīmē kolonnas
            for (int col = 1; col < this.boardColumns; col++)
            {
                Line line = new Line 
                {
                    StartPoint = new Avalonia.Point(distanceFromLeft + kvadratinaGarums * col, distanceFromTop),
                    EndPoint = new Avalonia.Point(distanceFromLeft + kvadratinaGarums * col, distanceFromTop + maxSquareSide),
                    Stroke = Brushes.Red,
                    StrokeThickness = 3
                };
                canvas.Children.Add(line);
            }
            //Zīmē rindas
            for (int row = 1; row < this.boardColumns; row++)
            {
                Line line = new Line 
                {
                    StartPoint = new Avalonia.Point(distanceFromLeft, distanceFromTop + kvadratinaGarums * row),
                    EndPoint = new Avalonia.Point(distanceFromLeft + maxSquareSide, distanceFromTop + kvadratinaGarums * row),
                    Stroke = Brushes.Red,
                    StrokeThickness = 3
                };
                canvas.Children.Add(line);
            }
        }

        /// <summary>
        /// Draws the figures of the current board position (on top of the board).
        /// </summary>
        private void DrawBoardFigures(Canvas canvas)
        {
            double canvasWidth = canvas.Bounds.Width; double canvasHeight = canvas.Bounds.Height;
            //Maksimālais garums, ko režģis var aizņemt (bez ārējā marginīša).
            double maxSquareSide = Math.Min(canvasWidth, canvasHeight) - 2 * margin; 
            double distanceFromLeft = (canvasWidth - maxSquareSide) / 2; 
            double distanceFromTop = (canvasHeight - maxSquareSide) / 2; 
            //Zīmē figūras uz galda.
            if (BoardPosition != null)
                for (int i = 0; i < boardColumns; i++)
                {
                    for (int j = 0; j < boardColumns; j++)
                    {
                        // Squares are read through GetPosSquare with (row, column). Values 1 and 2
                        // draw white and black pieces; any other value leaves the square empty.
                        if (BoardPosition.GetPosSquare(i, j) == WhiteFig)
                            DrawSimpleUnitOnGraphicsObject(canvas, i, j, whiteFigBrush, this.boardColumns,
                                        maxSquareSide, distanceFromLeft, distanceFromTop);
                        if (BoardPosition.GetPosSquare(i, j) == BlackFig)
                            DrawSimpleUnitOnGraphicsObject(canvas, i, j, blackFigBrush, this.boardColumns,
                                        maxSquareSide, distanceFromLeft, distanceFromTop);
                    }
                }
        }

        /// <summary>
        /// Main action for the animation, draws one frame.
        /// If there is no last move, the static board with figures is drawn.
        /// Otherwise the changed figures are drawn in the given phase, the rest stays static.
        /// </summary>
        /// <param name="canvas"></param>
        private void DrawBoardAnimationFrame(Canvas canvas, int[] lastMove, byte[] NewPosition,
                              List<int[]> animFigureList, int animPhase)
        {
            if (lastMove == null)
            {
                BoardPosition = NewPosition;
                DrawBoard();
                return;
            }
            
            // The colour now on the last-move square decides the flip direction. Pieces start in
            // the opposite colour and end in this one.
            int lastMoveColor = NewPosition.GetPosSquare(lastMove[0], lastMove[1]); 
            var (startAnimationBrush, endAnimationBrush) =
                GetStartEndAnimationBrush(whiteFigBrush, blackFigBrush, lastMoveColor);
            // Each frame rebuilds the whole board, then adds static and flipping pieces on top.
            DrawMainBoard(canvas);
            var (mainBoardHeight, mainBoardLeft, mainBoardTop) = CalculateMainBoardParams(canvas);
            for (int i = 0; i < boardColumns; i++)
            {
                for (int j= 0; j < boardColumns; j++)
                {
                    // animFigureList is never null here, because a null last move returned above.
                    if (!FigureNeedsToBeAnimated(i, j, animFigureList))
                    {
                        if (NewPosition.GetPosSquare(i, j) == WhiteFig) //statiskās figūras
                            DrawSimpleUnitOnGraphicsObject(canvas, i, j, whiteFigBrush, 
                                    boardColumns, mainBoardHeight, mainBoardLeft, mainBoardTop);
                        if (NewPosition.GetPosSquare(i, j) == BlackFig) 
                            DrawSimpleUnitOnGraphicsObject(canvas, i, j, blackFigBrush, 
                                    boardColumns, mainBoardHeight, mainBoardLeft, mainBoardTop);
                    }
                    else //Animējamā figūra
                    {
                        DrawSimpleUnitAnimationPhase(canvas, i, j, startAnimationBrush, endAnimationBrush, 
                            animPhase, animPhasesTotal, mainBoardHeight, mainBoardLeft, mainBoardTop);
                    }            
                }
            }
        }

        /// <summary>
        /// Uses the same geometry as DrawMainBoard. Both must change together, or pieces drift off
        /// the grid.
        /// </summary>
        private (double MainBoardHeight, double MainBoardLeft, double MainBoardTop) CalculateMainBoardParams(Canvas canvas)
        {
            double canvasWidth = canvas.Bounds.Width; double canvasHeight = canvas.Bounds.Height;
            double maxSquareSide = Math.Min(canvasWidth, canvasHeight) - 2 * margin; //Maksimālais garums, ko režģis var aizņemt (bez ārējā marginīša)
            double distanceFromLeft = (canvasWidth - maxSquareSide) / 2; //Distance no kreisās malas
            double distanceFromTop = (canvasHeight - maxSquareSide) / 2; //Distance no augšas
            return (maxSquareSide, distanceFromLeft, distanceFromTop);
        }

        /// <summary>
        /// Method for finding all figures that should be animated:
        /// the squares where the new position differs from the old one and the old one was not empty.
        /// </summary>
        private List<int[]> FindFiguresToAnimate(byte[] NewPosition, byte[] OldPosition) 
        {
            List<int[]> animFigureList = new List<int[]>();
            for (int i = 0; i < boardColumns; i++)
            {
                for (int j = 0; j < boardColumns; j++)
                {
                    int act = NewPosition.GetPosSquare(i, j);
                    int old = OldPosition.GetPosSquare(i, j);
                    // Only squares that held a piece before and now differ are flipped. A newly
                    // placed piece (old value 0) is not in the list and is drawn statically.
                    if (act != old && old != EmptyFig)
                    {
                        animFigureList.Add(new int[] { i, j });
                    }
                }
            }
            return animFigureList;
        }

        private bool FigureNeedsToBeAnimated(int row, int col, List<int[]> animFigureList)
        {
            for (int i = 0; i < animFigureList.Count; i++)
            {
                if (animFigureList[i][0] == row && animFigureList[i][1] == col) return true;
            }
            return false;
        }

        //Start brush is the opposite colour of the last move, end brush is the colour of the last move
        private (Brush, Brush) GetStartEndAnimationBrush(Brush BrushWhite, Brush BrushBlack, int LastMoveColor)
        {
            Brush BrushStart; Brush BrushEnd;
            if (LastMoveColor == WhiteFig)
            {
                BrushStart = BrushBlack;
                BrushEnd = BrushWhite;
            }
            else
            {
                BrushStart = BrushWhite;
                BrushEnd = BrushBlack;
            }
            return (BrushStart, BrushEnd);
        }

        /// <summary>
        /// Draws one protected square.
        /// </summary>
        private void DrawProtectedSquares(Canvas canvas, int row, int col, Brush currBrush,
            double boardLength, int boardColumns, double StartX, double StartY)
        {
            double squareWidth = boardLength / boardColumns;
            double CenterX = StartX + col * squareWidth + squareWidth / 2;
            // Row 0 is at the bottom. With a 50 px square and a 500 px board, row 0 starts at
            // top+450 and row 9 at top+0.
            double CenterY = StartY + boardLength - (row + 1) * squareWidth + squareWidth / 2;
            double x = CenterX - squareWidth / 2;
            double y = CenterY - squareWidth / 2;

            Rectangle rectProtectedSquare= new Rectangle();
            rectProtectedSquare.Tag = "ProtectedSquare";
            rectProtectedSquare.Height = squareWidth;
            rectProtectedSquare.Width = squareWidth;
            rectProtectedSquare.Stroke = Brushes.Black;
            rectProtectedSquare.StrokeThickness = 1;
            rectProtectedSquare.Fill = currBrush;
            Canvas.SetLeft(rectProtectedSquare, x); //Novietojam kvadrātiņu
            Canvas.SetTop(rectProtectedSquare, y); //Novietojam kvadrātiņu
            canvas.Children.Add(rectProtectedSquare);
        }

        /// <summary>
        /// Draws one figure as a circle in the given square.
        /// </summary>
        private void DrawSimpleUnitOnGraphicsObject(Canvas canvas, int row, int col, Brush currBrush, int boardColumns, 
                    double boardSizePix, double StartX, double StartY)
        {
            // A piece fills 90% of the square, leaving a 5% gap on each side.
            double height = 0.90f; double width = 0.90f;
            double squareWidth = boardSizePix / boardColumns; //Figūra aizņem tikai daļu kvadrāta.
            double unitHeightPix = height * boardSizePix / boardColumns;
            double unitWidthPix = width * boardSizePix / boardColumns;
            double CenterX = StartX + col * squareWidth + squareWidth / 2;
            double CenterY = StartY + boardSizePix - (row + 1) * squareWidth + squareWidth / 2;
            double x = CenterX - unitWidthPix / 2;
            double y = CenterY - unitHeightPix / 2;
            var ellipse = new Ellipse();
            ellipse.Tag = "Circle";
            ellipse.Height = unitHeightPix;
            ellipse.Width = unitWidthPix;
            ellipse.Fill = currBrush;
            Canvas.SetLeft(ellipse, x);
            Canvas.SetTop(ellipse, y);
            canvas.Children.Add(ellipse);
        }

        /// <summary>
        /// Draws the unit flipping, the square is the same, the width is changing (cos in phase) from phase 0 (full)
        ///  to phase Max/2 (width 0) to phase Max - full again, with the end colour.
        /// </summary>
        private void DrawSimpleUnitAnimationPhase(Canvas canvas, int row, int col, 
                Brush BrushStart, Brush BrushEnd, int animPhase, int animPhaseTotal,
                    double boardSizePix, double StartX, double StartY)
        {
            double height = 0.90f; double width = 0.90f;             
            double squareWidth = boardSizePix / boardColumns;
            double anglePhase = 3.14f / (animPhaseTotal-1);
            // anglePhase * animPhase runs from 0 to about pi over the phases. With 20 phases the
            // step is 3.14/19, about 0.165, so cos goes from 1 at phase 0 to about -1 at phase 19.
            double MathCOS = Math.Cos(anglePhase * animPhase); // 1->-1
            double relWidth = width * MathCOS;
            double relHeight = height;
            // The colour switches when the cosine stops being positive. With 20 phases this is at
            // phase 10, where the angle is about 1.65 and past pi/2, so the piece changes colour
            // when it is at its thinnest.
            Brush currBrush = BrushStart; if (MathCOS > 0) currBrush = BrushStart; else currBrush = BrushEnd;
            // Abs keeps the size positive in the second half, where the cosine is negative. The
            // piece shrinks to zero and then grows back.
            double unitWidthPix = Math.Abs(relWidth * boardSizePix / boardColumns); 
            double unitHeightPix = relHeight * boardSizePix / boardColumns;
            double CenterX = StartX + col * squareWidth + squareWidth / 2;
            double CenterY = StartY + boardSizePix - (row + 1) * squareWidth + squareWidth / 2;
            // The shrinking size is used for Width and for the horizontal offset, so the piece
            // narrows sideways and stays centred in its square.
            double x = CenterX - unitWidthPix / 2;
            double y = CenterY - unitHeightPix / 2;
            var ellipse = new Ellipse();
            ellipse.Tag = "Circle";
            ellipse.Height = unitHeightPix;
            ellipse.Width = unitWidthPix;
            ellipse.Fill = currBrush;
            Canvas.SetLeft(ellipse, x);
            Canvas.SetTop(ellipse, y);           
            canvas.Children.Add(ellipse);
        }

        /// <summary>
        /// Last move mark, circle size is 20% of the square size, in the middle of the square
        /// </summary>
        private void DrawLastMoveMark(Canvas canvas, int row, int col)
        {
            double canvasWidth = canvas.Bounds.Width; 
            double canvasHeight = canvas.Bounds.Height;
            double maxSquareSide = Math.Min(canvasWidth, canvasHeight) - 2 * margin; //Maksimālais garums, ko režģis var aizņemt (bez ārējā marginīša)
            double distanceFromLeft = (canvasWidth - maxSquareSide) / 2; //Distance no kreisās malas
            double distanceFromTop = (canvasHeight - maxSquareSide) / 2; //Distance no augšas
            
            // Marķieris 20% no kvadrātiņa platuma
            double height = 0.2; double width = 0.2;
            double squareWidth = maxSquareSide / boardColumns;
            // The marker is 20% of a square. A 50 px square gives a 10 px dot.
            double unitHeightPix = height * maxSquareSide / boardColumns;
            double unitWidthPix = width * maxSquareSide / boardColumns;

            double CenterX = distanceFromLeft + col * squareWidth + squareWidth / 2;
            double CenterY = distanceFromTop + maxSquareSide - (row + 1) * squareWidth + squareWidth / 2;
            double x = CenterX - unitWidthPix / 2;
            double y = CenterY - unitHeightPix / 2;

            Ellipse ellipse = new Ellipse();
            ellipse.Tag = "Circle"; 
            ellipse.Height = unitHeightPix; 
            ellipse.Width = unitWidthPix;
            ellipse.Fill = lastMoveBrush;
            Canvas.SetLeft(ellipse, x);
            Canvas.SetTop(ellipse, y);
            canvas.Children.Add(ellipse);
        }

        /// <summary>
        /// Remove all children in the canvas
        /// </summary>
        internal void ClearBoard()
        {
            canvas.Children.Clear();
        }

        /// <summary>
        /// Calculates the row and col on the board from the mouse X, Y coordinates
        /// For the sake of identifying to which Board square user has clicked.
        /// </summary>
        public (int row, int col) GetRowColFromMouseCoordinates(double mouseX, double mouseY)
        {
            double canvasWidth = canvas.Bounds.Width; 
            double canvasHeight = canvas.Bounds.Height;
            double maxSquareSide = Math.Min(canvasWidth, canvasHeight) - 2 * margin; //Maksimālais garums, ko laukums var aizņemt ekrānā (bez ārējā marginīša)
            double squareWidth = maxSquareSide / boardColumns; //Katra kvadratiņa platums/augstums
            // This uses the same centring as DrawMainBoard, so clicks map to the drawn grid.
            double leftX = canvas.Bounds.Width / 2 - maxSquareSide / 2; //Galda kreisā mala
            double rightX = canvas.Bounds.Width / 2 + maxSquareSide / 2; //Galda labā mala
            double upEdgeY = canvas.Bounds.Height / 2 - maxSquareSide / 2; //Galda augšējā mala
            double lowEdgeY = canvas.Bounds.Height / 2 + maxSquareSide / 2; //Galda apakšējā mala
            // Clicks in the margin or on the frame return (-1, -1).
            if (mouseX < leftX || mouseX > rightX || mouseY < upEdgeY || mouseY > lowEdgeY)
            {
                return (-1, -1); //Ārpus galda
            }
            // Truncation maps any point inside a square to that square's column.
            int col = (int)Math.Truncate((mouseX - leftX) / squareWidth);
            // Rows are counted from the bottom, so the top screen band gives row 9. This must
            // match the CenterY formulas, which place row 0 at the lowest square.
            int row = boardColumns - 1 - (int)Math.Truncate((mouseY - upEdgeY) / squareWidth); //Rindas skaita no lejas uz augšu
            return (row, col);
        }
    }
}

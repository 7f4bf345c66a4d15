/*
 * Runs a sliding-cart puzzle on a 6 by 6 board in the 3D scene. The constructor derives name
 * prefixes from the toggler and walks the entity tree for cart objects and a board object. It then
 * lays 36 cell points over the board and snaps each cart onto its nearest cells. Each cart's
 * PositionData keeps the board indexes it covers. PositionData.Move steps a dragged cart along its
 * single axis cell by cell, and NextIndex stops it at board edges and at cells other carts hold.
 * Mouse down picks the nearest cart under the cursor, mouse move feeds the travel of the pinned
 * point into Move, and mouse up snaps the cart onto the grid. When Move reports the winning
 * position, the state becomes Completing and OnTick slides the cart further before calling
 * PuzzleComplete.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using Engine;
using Engine.MapSystem;
using Engine.EntitySystem;
using Engine.SoundSystem;
using Engine.UISystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using Engine.PhysicsSystem;
using Engine.ResourceManagement;
using Engine.FileSystem;
using Engine.Networking;

using EngineNetwork = Engine.Networking;
using GameEntities;

#endregion Using Directives


namespace Game
{
    public class ShahtaWindow : PuzzleTemplate
    {
        /// <summary>
        /// Tracks one cart: its axis (DirIndex 0 for X, 1 for Y), its cell spacing, the board
        /// indexes its cells cover, and each cell's offset from the cart's bounds centre.
        /// </summary>
        public class PositionData
        {
            /// <summary>
            /// Unit axes in the board plane; DirIndex selects one of them, so a cart only ever
            /// moves along X or along Y.
            /// </summary>
            private static Vec3[] _directions = new Vec3[2] {new Vec3( 1.0f, 0.0f,  0.0f), new Vec3( 0.0f, 1.0f,  0.0f)};


            private float _halfSizeX;
            public float HalfSizeX
            {
                get { return _halfSizeX; }
                set { _halfSizeX = value; }
            }


            private float _halfSizeY;
            public float HalfSizeY
            {
                get { return _halfSizeY; }
                set { _halfSizeY = value; }
            }


            private int[] _indexes = null;

            /// <summary>
            /// Allocates one index per cell, each -1 until the caller assigns a board cell, and
            /// lays the cell offsets along Dir, Step apart, around the cart's centre.
            /// Indexes.Length already reads the new array. Example: 3 cells start at -1 step and
            /// give -Step, 0 and +Step; 2 cells start at -0.5 step and give -0.5 and +0.5 steps. A
            /// count of zero or less leaves both arrays empty.
            /// </summary>
            public void SetNumIndexes(int cnt)
            {
                if (cnt > 0)
                {
                    _indexes = new int[cnt];
                    _relativePoses = new Vec3[cnt];
                    Vec3 pos = -Step * ((((Indexes.Length & 1) == 1) ? (Indexes.Length >> 1) : ((Indexes.Length >> 2) + 0.5f)) * Dir);

                    for (int i = 0; i < cnt; ++i)
                    {
                        _indexes[i] = -1;
                        _relativePoses[i] = pos;
                        pos += Dir * Step;
                    }
                }
                else
                {
                    _indexes = new int[0];
                    _relativePoses = new Vec3[0];
                }
            }


            private int _dirIndex;
            public int DirIndex
            {
                get { return _dirIndex; }
                set { _dirIndex = value; }
            }


            private float _step;
            public float Step
            {
                get { return _step; }
                set { _step = value; }
            }


            /// <summary>
            /// Offset of each cell from the cart's bounds centre, filled by SetNumIndexes and then
            /// fixed, so moving the object moves every cell with it.
            /// </summary>
            Vec3[] _relativePoses = null;


            public Vec3 Dir
            {
                get { return _directions[DirIndex]; }
            }


            public int[] Indexes
            {
                get { return _indexes; }
            }


            /// <summary>
            /// Offset from the bounds centre to the object's Position, with Z set to 0; subtracting
            /// it from Position gives the bounds centre in X and Y.
            /// </summary>
            Vec3 _relativePos = new Vec3(0.0f, 0.0f, 0.0f);


            GameEntities.HOCollected _HOCollected;
            public GameEntities.HOCollected HOCollected
            {
                get { return _HOCollected; }
                private set { _HOCollected = value; }
            }


            /// <summary>
            /// World point of one cell of the cart: the bounds centre plus that cell's offset.
            /// </summary>
            public Vec3 GetPosition(int index)
            {
                return HOCollected.Position - _relativePos + _relativePoses[index];
            }


            public void SetPosition(Vec3 pos)
            {
                if (HOCollected != null)
                    HOCollected.Position = pos + _relativePos;

            }


            /// <summary>
            /// Shifts the whole cart so its first cell lies exactly on the board point of
            /// Indexes[0], at the cart's own height; the other cells follow because their offsets
            /// are fixed.
            /// </summary>
            public void Magnet(Vec3[] points)
            {
                Vec3 a = GetPosition(0);
                Vec3 b = points[Indexes[0]];
                b.Z = a.Z;

                HOCollected.Position += b - a;
            }


            /// <summary>
            /// Returns true only when a horizontal cart ends the step blocked with one of its cells
            /// on index 23, which is row 3, column 5, since index = row * 6 + column.
            /// </summary>
            public bool Move(Vec3 offsetPos, Dictionary<GameEntities.HOCollected, PositionData> vagonetki, Vec3[] points)
            {
                // Only the part of the drag along the cart's axis counts; a drag straight across
                // the axis gives zero and nothing moves.
                float dotted = Vec3.Dot(Dir, offsetPos);

                if (dotted != 0.0f)
                {
                    Vec3 offset = Dir * dotted;

                    // The leading cell decides the step: the first cell when moving in the
                    // negative direction, the last cell when moving in the positive one.
                    int side = (dotted < 0.0f) ? 0 : (Indexes.Length - 1);
                    int index = Indexes[side];
                    int nextIndex = index;
                    int prevIndex = index;
                    Vec3 currentPos = GetPosition(side) + offset;
                    Vec3 nextPoint = points[index];
                    // The leading point takes the board point's height, so the comparisons below
                    // stay in the board plane.
                    currentPos.Z = nextPoint.Z;

                    bool blocked = false;

                    // While the board point being checked lies behind the moved leading cell, that
                    // cell has crossed it, so the index advances one cell. NextIndex returning the
                    // same index means an edge or another cart is in the way.
                    while (Math.Sign(Vec3.Dot(nextPoint - currentPos, offset)) < 0)
                    {
                        nextIndex = NextIndex(index, DirIndex, 1, (dotted < 0.0f), this, vagonetki);

                        if (nextIndex == index)
                        {
                            blocked = true;
                            break;
                        }

                        prevIndex = index;
                        index = nextIndex;
                        nextPoint = points[index];
                    }


                    // Example: a horizontal two-cell cart on cells 12 and 13 dragged +1.2 cells
                    // passes points 13 and 14 and stops with point 15 still 0.8 cells ahead. Point
                    // 14 is nearer at 0.2 cells, so the leading index rounds to 14 and the cells
                    // become 13 and 14. The object itself moves the full 1.2 cells, and Magnet
                    // later aligns it.
                    if (index != Indexes[side])
                    {
                        currentPos = GetPosition(side) + offset;
                        if (prevIndex != index)
                        {
                            Vec3 reachedPoint = points[index];
                            reachedPoint.Z = currentPos.Z;
                            Vec3 prevPoint = points[prevIndex];
                            prevPoint.Z = currentPos.Z;
                            if ((reachedPoint - currentPos).LengthSqr() > (prevPoint - currentPos).LengthSqr())
                                index = prevIndex;
                        }

                        // Indexes are rewritten from the leading end, forward from the first cell
                        // or backward from the last, so the cart always covers a run of
                        // neighbouring cells.
                        if (side == 0)
                        {
                            while (side < Indexes.Length)
                            {
                                Indexes[side] = index;
                                side++;
                                index = NextIndex(index, DirIndex, false);
                            }
                        }
                        else
                        {
                            while (side >= 0)
                            {
                                Indexes[side] = index;
                                side--;
                                index = NextIndex(index, DirIndex, true);
                            }
                        }
                    }

                    // A blocked cart is snapped onto its new cells instead of following the whole
                    // drag, so it stops flush against the obstacle or edge.
                    if (blocked)
                    {
                        Magnet(points);

                        foreach (int i in Indexes)
                        {
                            if ((i == 23) && (DirIndex == 0))
                            {
                                return true;
                            }
                        }
                    }
                    else
                        HOCollected.Position += offset;
                }

                return false;
            }
            

            public static int NextIndex(int index, int dir, bool inverse)
            {
                return NextIndex(index, dir, 1, inverse, null, null);
            }


            public static int NextIndex(int index, int dir, int numSteps, bool inverse)
            {
                return NextIndex(index, dir, numSteps, inverse, null, null);
            }


            /// <summary>
            /// Returns the neighbour cell one step along dir, where dir above 0 steps a row of six
            /// and otherwise steps one cell within the row; inverse steps backward. It returns
            /// index unchanged when the step leaves cells 0 to 35, crosses into another row on the
            /// X axis, or reaches a cell listed by another object in allObjects. Example: index 5
            /// going +X gives 6, which is in row 1 rather than row 0, so 5 comes back; index 30
            /// going +Y gives 36, so 30 comes back.
            /// </summary>
            public static int NextIndex(int index, int dir, int numSteps, bool inverse, PositionData movedObject, Dictionary<GameEntities.HOCollected, PositionData> allObjects)
            {
                int beforeIndex;
                int nextIndex = index;
                bool goNext;

                for (int step = 0; step < numSteps; ++step)
                {
                    beforeIndex = index;

                    if (dir > 0)
                        nextIndex += (inverse) ? -6 : 6;
                    else
                        nextIndex += (inverse) ? -1 : 1;

                    goNext = true;
                    if ((nextIndex < 0) || (nextIndex > 35) || ((dir == 0) && ((beforeIndex / 6) != (nextIndex / 6))))
                    {
                        nextIndex = beforeIndex;
                        break;
                    }

                    // Without allObjects only the board limits apply; movedObject is skipped so a
                    // cart never blocks itself.
                    if (allObjects != null)
                    {
                        foreach (PositionData pd in allObjects.Values)
                        {
                            if (pd == movedObject)
                                continue;

                            for (int pdi = 0; pdi < pd.Indexes.Length; ++pdi)
                            {
                                if (pd.Indexes[pdi] == nextIndex)
                                {
                                    nextIndex = beforeIndex;
                                    goNext = false;
                                    break;
                                }
                            }
                            if (!goNext)
                                break;
                        }
                    }
                    index = beforeIndex;

                }
                return nextIndex;
            }


            public PositionData(GameEntities.HOCollected obj)
            {
                HOCollected = obj;

                if (HOCollected != null)
                {
                    _relativePos = HOCollected.Position - HOCollected.GetBounds().GetCenter();
                    _relativePos.Z = 0.0f;
                }
            }
        }

        enum ActionState { Playing, Completing }


        /// <summary>
        /// Each cart object mapped to its PositionData; the keys are the scene objects that mouse
        /// picking returns.
        /// </summary>
        Dictionary<GameEntities.HOCollected, PositionData> _vagonetki = new Dictionary<GameEntities.HOCollected, PositionData>();
        /// <summary>
        /// Cell centres of the board at index = row * 6 + column, with the column running along X
        /// and the row along Y.
        /// </summary>
        Vec3[] _points = new Vec3[36];
        
        GameEntities.ToggleSceneManager _toggler = null;

        Button _exitButton = null;

        /// <summary>
        /// Cart being dragged; it stays set through Completing so OnTick can finish sliding it.
        /// </summary>
        PositionData _draggedVagonetka = null;
        ActionState _actionState = ActionState.Playing;

        /// <summary>
        /// [0] is the distance slid so far during Completing; [1] is the total of two cells, set
        /// when the board is built.
        /// </summary>
        float[] _completeDist = new float[2];

        public ShahtaWindow(GameEntities.ToggleSceneManager toggler)
        {
            _toggler = toggler;

            _actionState = ActionState.Playing;
            int variant = -1;
            // toggler.Name - PascalName имя объекта, во фрорматной строке после опциональной буквы могут идти цифры, 
            // которые мы ловим через регулярное выражение ниже.
            if (_toggler != null)
            {
                // Captures the digits at the very end of the toggler's name, so a name ending in 2
                // gives variant 2; with no trailing digits, variant stays -1.
                Regex numberRegex = new Regex(@"([\d]+)$", RegexOptions.Compiled);

                Match match = numberRegex.Match(_toggler.Name);

                if (match.Success && (match.Groups.Count > 1))
                {
                    // а вот нужная нам информация - без первой группы
                    int.TryParse(match.Groups[1].Value, out variant);
                }
            }

            // Only puzzle variants 1 to 3 exist, and "abc"[variant - 1] needs variant in that
            // range, so anything else falls back to 1.
            if ((variant < 1) || (variant > 3))
                variant = 1;


            string searchName1 = String.Empty;
            string searchName2 = String.Empty;

            // также поддерживается задание имен при помощи *, где * это литера.
            String[] names = toggler.GetNamesList();

            // A single name ending in * gives a lowercased prefix; for example, "L6X*" searches
            // for "l6xvagonetka" and "l6xsektor".
            if ((names.Length == 1) && names[0].EndsWith("*"))
            {
                string part = names[0].Substring(0, names[0].Length - 1).ToLower();

                searchName1 = part + "vagonetka";
                searchName2 = part + "sektor";
            }
            else
            {
                // Otherwise the variant picks a letter: variant 2 gives "l6b_vagonetka" and
                // "l6b_sektor".
                searchName1 = "l6" + "abc"[variant - 1] + "_vagonetka";

                searchName2 = "l6" + "abc"[variant - 1] + "_sektor";
            }


            List<Entity> ents = new List<Entity>();
            GameEntities.HOCollected sectorObj = null;

            // Загружаем все HOCollectedType объекты со словом Vagonetka в имени 
            // и ищим обЪект HOCollectedType с именем Sector. 
            ents.Add(World.Instance);

            // This is a breadth-first walk over the whole entity tree from the world root. Names
            // are lowercased before matching, and so are the search prefixes.
            while (ents.Count > 0)
            {
                Entity ent = ents[0];
                ents.RemoveAt(0);

                MapObject obj = ent as MapObject;
                if (obj != null)
                {
                    GameEntities.HOCollected hoCol = obj as GameEntities.HOCollected;

                    // The cart prefix is checked first, so an object whose name matches both
                    // prefixes is taken as a cart.
                    if (obj.Name.ToLower().StartsWith(searchName1) && (hoCol != null))
                    {
                        _vagonetki[hoCol] = new PositionData(hoCol);
                    }
                    else if (obj.Name.ToLower().StartsWith(searchName2) && (obj is GameEntities.HOCollected))
                    {
                        // If several objects match the board prefix, the last one reached in the
                        // walk is kept.
                        sectorObj = obj as GameEntities.HOCollected;
                    }
                }

                ents.AddRange(ent.Children);
            }

            // если нашли шахматное поле...
            if (sectorObj != null)
            {
                Bounds bd = sectorObj.GetBounds();
                Vec3 c = bd.GetCenter();
                Vec3 s = bd.GetSize();
                // The board's bounds are split into six cells along each axis, and the first point
                // is the centre of the cell at the minimum X and Y corner. Example: a 6 by 6 board
                // centred on the origin gives 1-unit cells, with points[0] at (-2.5, -2.5),
                // points[5] at (2.5, -2.5) and points[6] at (-2.5, -1.5).
                float cellSizeX = s.X / 6.0f;
                float cellSizeY = s.Y / 6.0f;

                Vec3 pt = new Vec3(c.X - 0.5f * (s.X - cellSizeX), c.Y - 0.5f * (s.Y - cellSizeY), c.Z);

                _completeDist[1] = cellSizeX * 2.0f;

                int column = 0;

                for (int i = 0; i < 36; ++i)
                {
                    _points[i] = pt;

                    if (++column == 6)
                    {
                        column = 0;
                        pt.Y += cellSizeY;
                        // After the sixth column, X returns to the first column and Y advances one
                        // row.
                        pt.X -= 5.0f * cellSizeX;
                    }
                    else
                    {
                        pt.X += cellSizeX;
                    }
                }


                // Вычисляем координаты клеток для вагонеток в их текущем положении
                if (_vagonetki.Count > 0)
                {
                    GameEntities.HOCollected[] keys = new GameEntities.HOCollected[_vagonetki.Count];
                    _vagonetki.Keys.CopyTo(keys, 0);
                    foreach (GameEntities.HOCollected key in keys)
                    {
                        Bounds cartBounds = key.GetBounds();
                        PositionData pd = _vagonetki[key];
                        Vec3 sz = cartBounds.GetSize();
                        pd.HalfSizeX = 0.5f * sz.X;
                        pd.HalfSizeY = 0.5f * sz.Y;

                        // The longer side sets the axis, and the cart's length in cells is
                        // rounded; for example, a cart 1.9 cells long along X becomes a two-cell
                        // horizontal cart.
                        if (pd.HalfSizeX > pd.HalfSizeY)
                        {
                            pd.DirIndex = 0;
                            pd.Step = cellSizeX;
                            pd.SetNumIndexes((int)(Math.Round((pd.HalfSizeX * 2.0f / cellSizeX))));
                        }
                        else
                        {
                            pd.DirIndex = 1;
                            pd.Step = cellSizeY;
                            pd.SetNumIndexes((int)(Math.Round((pd.HalfSizeY * 2.0f / cellSizeY))));
                        }

                        // The first cell is snapped to the nearest board point by squared
                        // distance, measured at the board's height, and the whole cart is shifted
                        // by the same amount.
                        Vec3 firstCellPos = pd.GetPosition(0);
                        firstCellPos.Z = c.Z;

                        int index = 0;
                        float distSqr = (firstCellPos - _points[0]).LengthSqr();

                        for (int i = 1; i < 36; ++i)
                        {
                            float sqr = (firstCellPos - _points[i]).LengthSqr();
                            if (sqr < distSqr)
                            {
                                index = i;
                                distSqr = sqr;
                            }
                        }

                        Vec3 offs = _points[index] - firstCellPos;

                        pd.HOCollected.Position += offs;

                        pd.Indexes[0] = index;
                        for (int i = 1; i < pd.Indexes.Length; ++i)
                        {
                            // The remaining cells follow along the axis without an occupancy
                            // check, since no allObjects is passed.
                            pd.Indexes[i] = PositionData.NextIndex(pd.Indexes[i - 1], pd.DirIndex, false);
                        }
                    }
                }
            }

            resourceName = "Gui\\MyGUI\\ShahtaPuzzle.gui";
        }


        protected override void OnAttach()
        {
            base.OnAttach();

            // фиксируем клики по кнопке выхода
            _exitButton = (Button) window.Controls["Exit"];

            if (_exitButton != null)
            {
                _exitButton.Click += ClickClose;
            }
        }

        protected override void OnTick(float delta)
        {
            base.OnTick(delta);

            // если вагонетка двигаеться сама по инерции...

            if (_actionState == ActionState.Completing)
            {
                if (_draggedVagonetka != null)
                {
                    // просто сдвигаем вагонетку до конца, компенсируя погрешности округления...
                    float offs = delta * 10.0f;
                    // Slides at 10 units per second along the cart's axis; with 1-unit cells the
                    // two-cell run takes 2 seconds, about 100 ticks at delta 0.02, before
                    // PuzzleComplete is reached.
                    _completeDist[0] += offs;
                    if (_completeDist[0] < _completeDist[1])
                    {
                        _draggedVagonetka.HOCollected.Position += offs * _draggedVagonetka.Dir;

                    }
                    else if (!complited)
                    {
                       
                        PuzzleComplete();
                    }
                }
                else if (!complited)
                {
                 
                    PuzzleComplete();
                }
            }
        }

        protected override void Closed()
        {
            base.Closed();

            // очищаем все ссылки на обработчики сообщений
            if (_exitButton != null)
            {
                // Detaches the handler that OnAttach added and switches the toggler's scene off
                // when the window closes.
                _exitButton.Click -= ClickClose;
            }

            // и выход из сцены
            if (_toggler != null)
            {
                _toggler.Toggle(false);
            }
        }


        protected override bool OnMouseDown(EMouseButtons button)
        {
            // если не выбрана вагонетка, пробуем выбрать под курсором
            if ((_draggedVagonetka == null) && (_actionState == ActionState.Playing))
            {
                // Picks through the default camera; a ray with a NaN direction is skipped.
                Ray ray = RendererWorld.Instance.DefaultCamera.GetCameraToViewportRay(EngineApp.Instance.MousePosition);
                if (!float.IsNaN(ray.Direction.X))
                {
                    GameEntities.HOCollected foundObject = null;
                    // сюда передается SceneNode, пересекное лучом...
                    GameEntities.HOCollected obj = null;
                    float lastScale = 0.0f;
                    SceneManager.Instance.GetSceneNodes(ray, delegate(SceneNode node, float scale)
                    {
                        obj = node.UserData as GameEntities.HOCollected;
                        if (obj != null)
                        {
                            if (obj.Visible)
                            {
                                string nm = obj.Name.ToLower();
                                if (nm.Contains("vagonetka"))
                                {
                                    // GetSceneNodes reports each node the ray hits together with
                                    // its distance along the ray as scale; the smallest scale
                                    // wins, so the nearest visible cart is chosen.
                                    if ((foundObject == null) || (lastScale > scale))
                                    {
                                        foundObject = obj;
                                        lastScale = scale;
                                    }


                                    // The hit point is kept with Z dropped, so later drags are
                                    // measured from it in the board plane.
                                    _lastPinPoint = ray.Origin + (ray.Direction * scale);
                                    _lastPinPoint.Z = 0.0f;
                                }
                            }
                        }
                        obj = null;

                        return true;
                    });

                    if (foundObject != null)
                    {
                        // A picked object that is not one of this puzzle's carts leaves
                        // _draggedVagonetka null, so nothing is dragged.
                        _vagonetki.TryGetValue(foundObject, out _draggedVagonetka);
                    }
                }
            }


            return base.OnMouseDown(button);
        }


        Vec3 _lastPinPoint = new Vec3(0.0f, 0.0f, 0.0f);

        protected override void OnMouseMove()
        {
            // если ведем вагонетку по карте...
            if ((_draggedVagonetka != null) && (_actionState == ActionState.Playing))
            {
                Ray ray = RendererWorld.Instance.DefaultCamera.GetCameraToViewportRay(EngineApp.Instance.MousePosition);

                if (!float.IsNaN(ray.Direction.X))
                {
                    GameEntities.HOCollected obj = null;
                    Vec3 newPinPoint = new Vec3(0.0f, 0.0f, 0.0f);

                    SceneManager.Instance.GetSceneNodes(ray, delegate(SceneNode node, float scale)
                    {
                        obj = node.UserData as GameEntities.HOCollected;
                        if (obj != null)
                        {
                            if (obj.Visible)
                            {
                                string nm = obj.Name.ToLower();
                                if (nm.Contains("vagonetka"))
                                {
                                    newPinPoint = ray.Origin + (ray.Direction * scale);
                                    newPinPoint.Z = 0.0f;
                                    // Returning false stops at the first cart the ray reaches. obj
                                    // stays set only in that case, so the drag moves nothing while
                                    // the cursor is off every cart.
                                    return false;
                                }
                            }
                        }

                        obj = null;
                        return true;
                    });

                    if (obj != null)
                    {
                        // The drag offset is the travel of the hit point since the last event, so
                        // the cart follows the cursor in small increments.
                        Vec3 pinOffset = newPinPoint - _lastPinPoint;
                        _lastPinPoint = newPinPoint;

                        if (_draggedVagonetka.Move(pinOffset, _vagonetki, _points))
                        {
                            _actionState = ActionState.Completing;
                        }
                    }
                }
            }

            base.OnMouseMove();
        }


        protected override bool OnMouseUp(EMouseButtons button)
        {
            if (_draggedVagonetka != null)
            {
                // During Completing the cart is neither snapped nor released, because OnTick is
                // still sliding it.
                if (_actionState == ActionState.Playing)
                {
                    _draggedVagonetka.Magnet(_points);
                    _draggedVagonetka = null;
                }
            }

            return base.OnMouseUp(button);
        }
    }
}

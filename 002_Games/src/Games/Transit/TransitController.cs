/*
 * Builds a tile puzzle from a question's "mono" list of piece codes and "hoko" list of route
 * directions. The player then moves a car, ship or train from place to place along matching routes
 * until it reaches the goal. LoadQuestion creates one UI object per cell under a GridLayoutGroup.
 * WaitThenSet then freezes that layout, rotates and stretches each route tile, and fills every
 * Place's Connected list through ConnectPlaces. A click on a Place goes to OnClick when the place
 * is reachable and to OnErrorClick otherwise, while CanMove blocks input during either animation.
 * Undo steps back through the places moved from, and reaching the goal submits a correct answer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.Transit
{
    public class TransitController : IGameController
    {

        /// <summary>
        /// Marks a cell as a route tile. Rotation is the "hoko" direction code that both
        /// WaitThenSet and ConnectPlaces switch on. Long is read only for the straight codes 0 and
        /// 1 when finding the route's ends, but for every code when sizing its image.
        /// </summary>
        public class Route : MonoBehaviour
        {
            public int Rotation;
            public bool Long;
            public RouteType RouteType;
        }

        /// <summary>
        /// A stop on the board that the vehicle can occupy. Connected holds the places it can be
        /// entered from, and CanGo is recomputed by AddButtonsToNextPlaces after each move or undo.
        /// </summary>
        public class Place : MonoBehaviour
        {
            public TransitController TransitController;
            public PlaceType PlaceType;
            public List<Place> Connected = new List<Place>();
            public bool CanGo;

            private void OnEnable()
            {
                var button = gameObject.AddComponent<Button>();
                button.onClick.AddListener(OnClick);
            }

            private void OnClick()
            {
                // Clicks are ignored while CanMove is false. Otherwise an unreachable place plays
                // the bump animation and a reachable one moves the player there.
                if (TransitController.CanMove && CanGo == false)
                {
                    TransitController.OnErrorClick(this);
                }
                else if (TransitController.CanMove && CanGo == true)
                {
                    TransitController.OnClick(this);
                }
            }
        }

        public enum PlaceType
        {
            Car,
            Ship,
            Train,
            Goal
        };

        public enum RouteType
        {
            River,
            Road,
            Traintrack
        };

        #region UI variables

        [SerializeField] GridLayoutGroup gameGrid;

        [SerializeField] Sprite[] carStay;
        [SerializeField] Sprite[] shipStay;
        [SerializeField] Sprite[] trainStay;

        [SerializeField] Sprite carWait;
        [SerializeField] Sprite shipWait;
        [SerializeField] Sprite trainWait;

        [SerializeField] Sprite carPassed;
        [SerializeField] Sprite shipPassed;
        [SerializeField] Sprite trainPassed;

        [SerializeField] Sprite[] goal;
        [SerializeField] Sprite[] goalReached;

        [SerializeField] Sprite road;
        [SerializeField] Sprite river;
        [SerializeField] Sprite traintrack;

        [SerializeField] GameObject movingCar;
        [SerializeField] GameObject movingShip;
        [SerializeField] GameObject movingTrain;

        [SerializeField] Animator undoAnimation;

        #endregion

        /// <summary>
        /// Cleared when a move, bump or undo starts, and set again by AddButtonsToNextPlaces or at
        /// the end of ErrorMove. It stays false after the goal is reached, which also blocks Undo.
        /// </summary>
        public bool CanMove;

        /// <summary>
        /// Every built cell in row-major order, indexed as row * gridLength + column. Blank cells
        /// are destroyed later but keep their slots, so entries can compare equal to null.
        /// </summary>
        List<GameObject> pieces;
        List<GameObject> blanks;

        Coroutine goalAnimation;
        Coroutine playerAnimation;

        Place player;
        /// <summary>
        /// Places the player has moved away from, most recent last. Undo pops from the end, and
        /// bumps never push.
        /// </summary>
        List<Place> undoList = new List<Place>();

        /// <summary>
        /// Columns and rows actually built, taken from where the goal cell sits in the square mono
        /// list.
        /// </summary>
        int gridLength;
        int gridHeight;

        int spacing;
        int cellSize;
        float routeLength;
        int yOffset;

        Coroutine buttonAnimation;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            CleanUp();

            // Re-enabled because WaitThenSet turns the layout off, and it must run again to place
            // the new cells. The zero alpha hides them until WaitThenSet has reshaped the routes.
            gameGrid.enabled = true;
            var gameCanvas = gameGrid.GetComponent<CanvasGroup>();
            gameCanvas.alpha = 0;

            var monoList = question["mono"] as List<object>;
            var hokoList = question["hoko"] as List<object>;

            // mono is read as a square of length by length codes. A list of 49 gives 7, and a
            // count that is not a perfect square is rounded down.
            int length = (int)Mathf.Sqrt(monoList.Count);

            // Each goal code 5 found in row-major order overwrites the size, so the last one fixes
            // the bottom-right corner of the built area. A goal at row 4, column 6 of a 7 by 7
            // list gives 7 columns and 5 rows, and no cells past it are created.
            for(int i = 0; i < length; i++)
            {
                for(int j = 0; j < length; j++)
                {
                    if(System.Convert.ToInt16(monoList[i * length + j]) == 5)
                    {
                        gridLength = j + 1;
                        gridHeight = i + 1;
                    }
                }
            }

            // SetSizes knows only 3, 5, 7 and 9 columns. Any other count keeps the sizes from the
            // previous question.
            SetSizes(gridLength);

            gameGrid.constraintCount = gridLength;
            gameGrid.cellSize = new Vector2(cellSize, cellSize);
            gameGrid.spacing = new Vector2(spacing, spacing);

            pieces = new List<GameObject>();
            blanks = new List<GameObject>();

            for (int i = 0; i < gridHeight; i++)
            {
                for(int j = 0; j < gridLength; j++)
                {
                    // monoList is indexed with the full square width length, while pieces holds
                    // only gridLength columns per row. The two indexings differ whenever the goal
                    // is not in the last column.
                    int monoKind = System.Convert.ToInt16(monoList[i * length + j]);   //physical location

                    GameObject piece = new GameObject("piece");
                    Image pieceImage = piece.AddComponent<Image>();

                    // A code without a case leaves a sprite-less Image with no Place or Route.
                    // Only code 0 is recorded for later removal.
                    switch (monoKind)
                    {
                        case 0:
                            blanks.Add(piece);
                            break;

                        case 1: //car
                            pieceImage.sprite = carWait;

                            var carLoc = piece.AddComponent<Place>();
                            carLoc.PlaceType = PlaceType.Car;
                            carLoc.TransitController = this;
                            break;

                        case 10:    //player car
                            pieceImage.sprite = carStay[0];
                            // The starting cell blinks between its two stay sprites, and
                            // playerAnimation keeps the handle so a move can stop it.
                            playerAnimation = StartCoroutine(Animate(pieceImage, carStay[0], carStay[1]));

                            var playerCarLoc = piece.AddComponent<Place>();
                            playerCarLoc.PlaceType = PlaceType.Car;
                            playerCarLoc.TransitController = this;
                            player = playerCarLoc;
                            break;

                        case 2: //ship
                            pieceImage.sprite = shipWait;

                            var shipLoc = piece.AddComponent<Place>();
                            shipLoc.PlaceType = PlaceType.Ship;
                            shipLoc.TransitController = this;
                            break;

                        case 20:    //player ship
                            pieceImage.sprite = shipStay[0];
                            playerAnimation = StartCoroutine(Animate(pieceImage, shipStay[0], shipStay[1]));

                            var playerShipLoc = piece.AddComponent<Place>();
                            playerShipLoc.PlaceType = PlaceType.Ship;
                            playerShipLoc.TransitController = this;
                            player = playerShipLoc;
                            break;

                        case 8: //train
                            pieceImage.sprite = trainWait;

                            var trainLoc = piece.AddComponent<Place>();
                            trainLoc.PlaceType = PlaceType.Train;
                            trainLoc.TransitController = this;
                            break;

                        case 80:    //player train
                            pieceImage.sprite = trainStay[0];
                            playerAnimation = StartCoroutine(Animate(pieceImage, trainStay[0], trainStay[1]));

                            var playerTrainLoc = piece.AddComponent<Place>();
                            playerTrainLoc.PlaceType = PlaceType.Train;
                            playerTrainLoc.TransitController = this;
                            player = playerTrainLoc;
                            break;

                        case 3: //river short
                            pieceImage.sprite = river;

                            var riverRoute = piece.AddComponent<Route>();
                            // The direction code comes from the hoko entry at the same square
                            // index as the mono code.
                            riverRoute.Rotation = System.Convert.ToInt16(hokoList[i * length + j]);
                            // Sliced, so the later sizeDelta stretches the sprite's middle instead
                            // of scaling its borders.
                            pieceImage.type = Image.Type.Sliced;
                            riverRoute.Long = false;
                            riverRoute.RouteType = RouteType.River;
                            break;

                        case 6: //river long
                            pieceImage.sprite = river;

                            var riverRouteL = piece.AddComponent<Route>();
                            riverRouteL.Rotation = System.Convert.ToInt16(hokoList[i * length + j]);
                            pieceImage.type = Image.Type.Sliced;
                            riverRouteL.Long = true;
                            riverRouteL.RouteType = RouteType.River;
                            break;
                            
                        case 4: //road short
                            pieceImage.sprite = road;

                            var roadRoute = piece.AddComponent<Route>();
                            roadRoute.Rotation = System.Convert.ToInt16(hokoList[i * length + j]);
                            pieceImage.type = Image.Type.Sliced;
                            roadRoute.Long = false;
                            roadRoute.RouteType = RouteType.Road;
                            break;

                        case 7: //road long
                            pieceImage.sprite = road;

                            var roadRouteL = piece.AddComponent<Route>();
                            roadRouteL.Rotation = System.Convert.ToInt16(hokoList[i * length + j]);
                            pieceImage.type = Image.Type.Sliced;
                            roadRouteL.Long = true;
                            roadRouteL.RouteType = RouteType.Road;
                            break;

                        case 9: //traintrack short
                            pieceImage.sprite = traintrack;

                            var traintrackRoute = piece.AddComponent<Route>();
                            traintrackRoute.Rotation = System.Convert.ToInt16(hokoList[i * length + j]);
                            pieceImage.type = Image.Type.Sliced;
                            traintrackRoute.Long = false;
                            traintrackRoute.RouteType = RouteType.Traintrack;
                            break;

                        case 90: //traintrack long
                            pieceImage.sprite = traintrack;

                            var traintrackRouteL = piece.AddComponent<Route>();
                            traintrackRouteL.Rotation = System.Convert.ToInt16(hokoList[i * length + j]);
                            pieceImage.type = Image.Type.Sliced;
                            traintrackRouteL.Long = true;
                            traintrackRouteL.RouteType = RouteType.Traintrack;
                            break;

                        case 5:
                            pieceImage.sprite = goal[0];
                            // goalAnimation keeps the goal's blink so MovePlayer can swap it for
                            // the reached sprites.
                            goalAnimation = StartCoroutine(Animate(pieceImage, goal[0], goal[1]));

                            var goalLoc = piece.AddComponent<Place>();
                            goalLoc.PlaceType = PlaceType.Goal;
                            goalLoc.TransitController = this;
                            break;
                    }

                    // Passing false keeps local values instead of preserving the world position,
                    // so the grid decides where the cell goes.
                    piece.transform.SetParent(gameGrid.transform, false);
                    pieces.Add(piece);
                }
            }

            StartCoroutine(WaitThenSet());            
        }

        IEnumerator WaitThenSet()
        {
            // Waits one frame so the GridLayoutGroup can place the new cells. It then disables the
            // layout, so the moves, resizes and sibling changes below are not undone by another
            // layout pass.
            yield return new WaitForEndOfFrame();

            gameGrid.enabled = false;

            yield return new WaitForEndOfFrame();

            for (int i = 0; i < pieces.Count; i++)
            {
                var route = pieces[i].GetComponent<Route>();
                if(route == null)
                {
                    continue;
                }
                float rotation = 0.0f;
                float lineLength = routeLength;

                Image routeImage = pieces[i].GetComponent<Image>();
                // SetNativeSize is overridden by the sizeDelta below. Moving the route to the
                // first sibling makes it draw before, and so under, the vehicle and goal images.
                routeImage.SetNativeSize();
                routeImage.transform.SetAsFirstSibling();

                // Codes 0 and 1 are horizontal and vertical and double in length only when Long.
                // Codes 2 to 7 are diagonals and are always drawn at double length.
                switch (route.Rotation)
                {
                    case 0:
                        rotation = 0.0f;
                        if (route.Long)
                        {
                            lineLength = routeLength * 2.0f;
                        }
                        break;
                    case 1:
                        rotation = 90.0f;
                        if (route.Long)
                        {
                            lineLength = routeLength * 2.0f;
                        }
                        break;
                    case 2:
                        rotation = 45.0f;
                        lineLength = routeLength * 2.0f;
                        break;
                    case 3:
                        rotation = 315.0f;
                        lineLength = routeLength * 2.0f;
                        break;
                    case 4:
                        rotation = 25.0f;
                        lineLength = routeLength * 2.0f;
                        break;
                    case 5:
                        rotation = 335.0f;
                        lineLength = routeLength * 2.0f;
                        break;
                    case 6:
                        rotation = 295.0f;
                        lineLength = routeLength * 2.0f;
                        break;
                    case 7:
                        rotation = 65.0f;
                        lineLength = routeLength * 2.0f;
                        break;
                }
                Transform currentTransform = pieces[i].transform;
                currentTransform.localEulerAngles = new Vector3(0.0f, 0.0f, rotation);
                // Width example for 5 columns, where routeLength is 225: a short straight route is
                // 225 and a diagonal is 450. Any Long route is widened a further 1.5 times, so a
                // long straight route is 675. The height is fixed at 95.
                currentTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(
                    route.Long ? lineLength * 1.5f : lineLength,
                    95.0f);
                // Each route is lowered by yOffset from its grid position, while the places keep
                // theirs.
                Vector3 pos = currentTransform.localPosition;
                currentTransform.localPosition = new Vector3(
                    pos.x,
                    pos.y - yOffset,
                    pos.z);

                ConnectPlaces(route, i);
            }

            // Blank cells only held slots in the layout. Destroying them leaves null entries in
            // pieces, which AddButtonsToNextPlaces skips.
            for (int i = 0; i < blanks.Count; i++)
            {
                Destroy(blanks[i]);
            }

            var gameCanvas = gameGrid.GetComponent<CanvasGroup>();
            gameCanvas.alpha = 1;

            // Computes CanGo for the starting place and sets CanMove, so input opens only once
            // setup is finished.
            AddButtonsToNextPlaces();
        }

        /// <summary>
        /// After three seconds without a move or undo, the undo button's Animator is switched on.
        /// </summary>
        IEnumerator AnimateUndoButton()
        {
            yield return new WaitForSeconds(3.0f);

            undoAnimation.enabled = true;
        }

        /// <summary>
        /// Stops any pending or running highlight and restarts the three-second timer, but only
        /// when there is something to undo.
        /// </summary>
        void RestartAnimateUndoButton()
        {
            if (buttonAnimation != null)
            {
                StopCoroutine(buttonAnimation);
                undoAnimation.enabled = false;
            }

            if (undoList.Count > 0)
            {
                buttonAnimation = StartCoroutine(AnimateUndoButton());
            }
        }

        public void OnClick(Place selected)
        {
            CanMove = false;

            // The place being left goes onto the undo history before player changes.
            undoList.Add(player);
            if(playerAnimation != null)
            {
                StopCoroutine(playerAnimation);
            }
            RestartAnimateUndoButton();

            // The place left behind switches to its passed sprite, with the default branch
            // covering trains.
            switch (player.PlaceType)
            {
                case PlaceType.Car:
                    player.GetComponent<Image>().sprite = carPassed;
                    break;
                case PlaceType.Ship:
                    player.GetComponent<Image>().sprite = shipPassed;
                    break;
                default:
                    player.GetComponent<Image>().sprite = trainPassed;
                    break;
            }

            // The type of the place being left, not of the target, picks the moving sprite and
            // sound.
            StartCoroutine(MovePlayer(player.PlaceType, selected));
        }

        public void OnErrorClick(Place selected)
        {
            // Freezes input and sets the passed sprite as OnClick does, but pushes nothing onto
            // undoList, and the player stays put.
            CanMove = false;

            if(playerAnimation != null)
            {
                StopCoroutine(playerAnimation);
            }

            switch (player.PlaceType)
            {
                case PlaceType.Car:
                    player.GetComponent<Image>().sprite = carPassed;
                    break;
                case PlaceType.Ship:
                    player.GetComponent<Image>().sprite = shipPassed;
                    break;
                default:
                    player.GetComponent<Image>().sprite = trainPassed;
                    break;
            }

            StartCoroutine(ErrorMove(player.PlaceType, selected));
        }

        IEnumerator ErrorMove(PlaceType placeType, Place selected)
        {
            GameObject animator;

            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MAZE_CRASH);

            switch (placeType)
            {
                case PlaceType.Car:
                    animator = movingCar;
                    break;
                case PlaceType.Ship:
                    animator = movingShip;
                    break;
                default:
                    animator = movingTrain;
                    break;
            }

            Vector3 oldPos = player.transform.localPosition;
            animator.transform.localPosition = oldPos;
            animator.SetActive(true);

            // The vehicle travels a fifth of the way toward the clicked place and back, 0.1
            // seconds each way. From (0, 0) toward (200, -100) it goes to (40, -20).
            Vector3 newPos = selected.transform.localPosition - animator.transform.localPosition;
            newPos.x = newPos.x / 5;
            newPos.y = newPos.y / 5;
            newPos = oldPos + newPos;
            iTween.MoveTo(animator, newPos, 0.1f);

            yield return new WaitForSeconds(0.1f);
            iTween.MoveTo(animator, oldPos, 0.1f);
            yield return new WaitForSeconds(0.1f);

            animator.SetActive(false);

            // Restores the blinking stay sprites on the unchanged current place, then waits a
            // frame before reopening input.
            Image playerImage = player.GetComponent<Image>();
            switch (player.PlaceType)
            {
                case PlaceType.Car:
                    playerImage.sprite = carStay[0];
                    playerAnimation = StartCoroutine(Animate(playerImage, carStay[0], carStay[1]));
                    break;
                case PlaceType.Ship:
                    playerImage.sprite = shipStay[0];
                    playerAnimation = StartCoroutine(Animate(playerImage, shipStay[0], shipStay[1]));
                    break;
                default:
                    playerImage.sprite = trainStay[0];
                    playerAnimation = StartCoroutine(Animate(playerImage, trainStay[0], trainStay[1]));
                    break;
            }

            yield return new WaitForEndOfFrame();

            CanMove = true;
        }

        public void Undo()
        {
            // Undo needs open input and a non-empty history. It is unavailable while a move runs
            // and after the goal is reached.
            if (CanMove && undoList.Count > 0)
            {
                CanMove = false;

                if (playerAnimation != null)
                {
                    StopCoroutine(playerAnimation);
                }

                // The place being left returns to its wait sprite, like an unvisited stop.
                switch (player.PlaceType)
                {
                    case PlaceType.Car:
                        player.GetComponent<Image>().sprite = carWait;
                        break;
                    case PlaceType.Ship:
                        player.GetComponent<Image>().sprite = shipWait;
                        break;
                    default:
                        player.GetComponent<Image>().sprite = trainWait;
                        break;
                }

                // The most recent place moved from becomes the player again and leaves the
                // history.
                player = undoList[undoList.Count - 1];
                undoList.RemoveAt(undoList.Count - 1);

                RestartAnimateUndoButton();

                Image playerImage = player.GetComponent<Image>();

                switch (player.PlaceType)
                {
                    case PlaceType.Car:
                        playerImage.sprite = carStay[0];
                        playerAnimation = StartCoroutine(Animate(playerImage, carStay[0], carStay[1]));
                        break;
                    case PlaceType.Ship:
                        playerImage.sprite = shipStay[0];
                        playerAnimation = StartCoroutine(Animate(playerImage, shipStay[0], shipStay[1]));
                        break;
                    default:
                        playerImage.sprite = trainStay[0];
                        playerAnimation = StartCoroutine(Animate(playerImage, trainStay[0], trainStay[1]));
                        break;
                }
                // Recomputes reachability from the restored place and reopens input.
                AddButtonsToNextPlaces();
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BACK_PROMENU	);
            }
        }

        IEnumerator MovePlayer(PlaceType placeType, Place selected)
        {
            GameObject animator;

            switch (placeType)
            {
                case PlaceType.Car:
                    Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_CAR);
                    animator = movingCar;
                    break;
                case PlaceType.Ship:
                    Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SHIP);
                    animator = movingShip;
                    break;
                default:
                    Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_TRAIN);
                    animator = movingTrain;
                    break;
            }

            // A separate moving object slides from the current place to the target over 0.25
            // seconds. player changes only after the slide and one physics step.
            animator.transform.localPosition = player.transform.localPosition;
            animator.SetActive(true);
            iTween.MoveTo(animator, selected.transform.localPosition, 0.25f);

            yield return new WaitForSeconds(0.25f);
            yield return new WaitForFixedUpdate();

            animator.SetActive(false);
            player = selected;

            Image playerImage = player.GetComponent<Image>();
            // Reaching the goal swaps its blink for the reached sprites and submits. CanMove is
            // left false, so no further moves or undos are accepted.
            if (player.PlaceType == PlaceType.Goal)
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ATTENTION2);

                StopCoroutine(goalAnimation);
                goalAnimation = StartCoroutine(Animate(playerImage, goalReached[0], goalReached[1]));
                StartCoroutine(OnFinish());
            }
            else
            {
                // The new place's own type picks the stay sprites. The vehicle can therefore
                // change, for example from car to ship, when a road led from a car place to a ship
                // place.
                switch (player.PlaceType)
                {
                    case PlaceType.Car:
                        playerImage.sprite = carStay[0];
                        playerAnimation = StartCoroutine(Animate(playerImage, carStay[0], carStay[1]));
                        break;
                    case PlaceType.Ship:
                        playerImage.sprite = shipStay[0];
                        playerAnimation = StartCoroutine(Animate(playerImage, shipStay[0], shipStay[1]));
                        break;
                    default:
                        playerImage.sprite = trainStay[0];
                        playerAnimation = StartCoroutine(Animate(playerImage, trainStay[0], trainStay[1]));
                        break;
                }

                AddButtonsToNextPlaces();
            }
        }

        void AddButtonsToNextPlaces()
        {
            for (int index = 0; index < pieces.Count; index++)
            {
                // Slots of destroyed blank cells compare equal to null.
                if(pieces[index] == null)
                {
                    continue;
                }
                var piece = pieces[index].GetComponent<Place>();
                if (piece == null)
                {
                    continue;
                }

                // A place is reachable when the current place is among the places it can be
                // entered from. Route cells have no Place and are skipped.
                piece.CanGo = piece.Connected.Contains(player);
            }

            CanMove = true;
        }

        void ConnectPlaces(Route route, int routePos)
        {
            // Finds the two cells a route joins from its index and direction code, stepping 1 per
            // column and gridLength per row.
            int before = 0;
            int after = 0;

            switch (route.Rotation)
            {
                case 0: //left to right
                    if (route.Long)
                    {
                        before = routePos - 2;
                        after = routePos + 2;
                    }
                    else
                    {
                        before = routePos - 1;
                        after = routePos + 1;
                    }
                    break;
                // With 5 columns, a short vertical route at index 12 (row 2, column 2) joins
                // indexes 7 and 17, and a long one joins 2 and 22.
                case 1: //up to down
                    if (route.Long)
                    {
                        before = routePos - gridLength - gridLength;
                        after = routePos + gridLength + gridLength;
                    }
                    else
                    {
                        before = routePos - gridLength;
                        after = routePos + gridLength;
                    }
                    break;
                // With 5 columns, code 2 at index 7 joins index 3 (row 0, column 3) and index 11
                // (row 2, column 1).
                case 2: //bottom left to top right
                    before = routePos - gridLength + 1;
                    after = routePos + gridLength - 1;
                    break;
                case 3: //top left to bottom right
                    before = routePos - gridLength - 1;
                    after = routePos + gridLength + 1;
                    break;
                case 4: //twice as far on the left
                    before = routePos - gridLength + 2;
                    after = routePos + gridLength - 2;
                    break;
                case 5: //twice as far on the right
                    before = routePos - gridLength - 2;
                    after = routePos + gridLength + 2;
                    break;
                case 6: //twice as far on the top
                    before = routePos - gridLength - gridLength - 1;
                    after = routePos + gridLength + gridLength + 1;
                    break;
                case 7: //twice as far on the bottom
                    before = routePos - gridLength - gridLength + 1;
                    after = routePos + gridLength + gridLength - 1;
                    break;
            }

            // Both ends are read without range or null checks, so the data must put a Place on
            // each end inside the built grid.
            Place beforeP = pieces[before].GetComponent<Place>();
            Place afterP = pieces[after].GetComponent<Place>();

            // One end becomes reachable from the other only when that other end's type matches the
            // route. A road from a car to a ship lets the car reach the ship but not the reverse.
            // A Goal matches no route, so routes lead into the goal but never out of it.
            if(route.RouteType == RouteType.Road 
                    && beforeP.PlaceType == PlaceType.Car
                || route.RouteType == RouteType.River 
                    && beforeP.PlaceType == PlaceType.Ship
                || route.RouteType == RouteType.Traintrack 
                    && beforeP.PlaceType == PlaceType.Train)
            {
                // Two routes joining the same pair add duplicates, which does not affect the
                // Contains check in AddButtonsToNextPlaces.
                afterP.Connected.Add(pieces[before].GetComponent<Place>());
            }
            if(route.RouteType == RouteType.Road 
                    && afterP.PlaceType == PlaceType.Car
                || route.RouteType == RouteType.River 
                    && afterP.PlaceType == PlaceType.Ship
                || route.RouteType == RouteType.Traintrack 
                    && afterP.PlaceType == PlaceType.Train)
            {
                beforeP.Connected.Add(pieces[after].GetComponent<Place>());
            }
        }

        void SetSizes(int length)
        {
            // Negative spacing makes neighbouring cells overlap. Larger boards get smaller cells,
            // shorter route units and a smaller route shift.
            if(length == 3)
            {
                cellSize = 300;
                spacing = -20;
                routeLength = 450.0f;
                yOffset = 50;
            }
            else if (length == 5)
            {
                cellSize = 280;
                spacing = -120;
                routeLength = 225.0f;
                yOffset = 50;
            }
            else if (length == 7)
            {
                cellSize = 200;
                spacing = -80;
                routeLength = 180.0f;
                yOffset = 38;
            }
            else if (length == 9)
            {
                cellSize = 180;
                spacing = -80;
                routeLength = 150.0f;
                yOffset = 30;
            }
        }

        IEnumerator Animate(Image place, Sprite sp1, Sprite sp2)
        {
            // Runs until stopped, swapping sprites every 0.25 seconds. It starts with sp2, because
            // the first assignment happens before the first yield. When stopped, the image keeps
            // whichever sprite was set last.
            while (true)
            {
                place.sprite = sp2;
                yield return new WaitForSeconds(0.25f);
                place.sprite = sp1;
                yield return new WaitForSeconds(0.25f);
            }
        }

        IEnumerator OnFinish()
        {
            // Reaching the goal is the only place this controller submits, and the answer is
            // always marked correct.
            OnClickAnswer();
            yield return SubmitAnswer(true);
        }

        public override void Restart()
        {
            base.Restart();
        }

        void CleanUp()
        {
            // Removes the previous board, including the null slots of destroyed blanks. It also
            // stops every stored animation so none keeps writing to destroyed images.
            if(pieces != null)
            {
                for (int i = 0; i < pieces.Count; i++)
                {
                    Destroy(pieces[i]);
                }
            }

            if (goalAnimation != null)
            {
                StopCoroutine(goalAnimation);
            }
            if (playerAnimation != null)
            {
                StopCoroutine(playerAnimation);
            }
            if (buttonAnimation != null)
            {
                StopCoroutine(buttonAnimation);
            }

            // Emptying the history keeps Undo from returning to a place on the old board.
            undoList.Clear();
        }
    }
}

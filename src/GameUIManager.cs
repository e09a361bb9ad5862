/*
 * Drives the in-game HUD for one Game. It switches between the placement, waiting, in-progress and
 * finished screens, shows ship and turn information, and turns action buttons on and off. Awake
 * publishes the singleton, hides the HUD and wires every button once. Init binds a game,
 * subscribes to its state, turn-submission and selection events and replays the current state, and
 * Uninit reverses this. Game_onStateChanged picks the root screen and end panel, while Refresh,
 * called every frame from Update, rebuilds labels and button visibility from the game state and
 * selectedBoardEntity.
 */
using MiroRix;
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using static BoardEntity;
using UnityEngine.UI;

public class GameUIManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake; the end-of-game panels reach player2Panel through it.
    /// </summary>
    public static GameUIManager instance;

    public GameObject gameSelectionUI;
    public GameObject gameWaitingForOpponentToJoinUI;
    public GameObject gameInProgressUI;
    public GameObject gameFinishedUI;

    public GameUIPlayerPanel player1Panel;
    public GameUIPlayerPanel player2Panel;
    public Button menuBtn;

    [Header("Selection")] 
    public GameObject selectionShipInfo;
    public TMP_Text selectionInstructionLbl;
    public TMP_Text selectionShipTitleLbl;
    public TMP_Text selectionShipBodyLbl;
    public Button selectionShipInfoBtn;
    public Button useLastSelectionBtn;
    public Button randomisePlacementBtn;
    public Button startGameBtn;

    [Header("In Progress")]
    [Header("WaitingForOpponentToJoin")]
	public GameObject shipInfo;
	public TMP_Text shipInfoTitleLbl;
    public TMP_Text shipInfoBodyLbl;

    public GameObject turnInfo;
    public TMP_Text turnInfoTitleLbl;
    public TMP_Text turnInfoBodyLbl;

    public GameObject myTurnArrowOn;
    public GameObject myTurnArrowOff;
    public GameObject theirTurnArrowOn;
    public GameObject theirTurnArrowOff;

	public Button activateBtn;
    public Button retreatBtn;
	public Button revealBtn;
    public Button doneBtn;
    public Button replayLastMoveBtn;
    public Button closeShipInfoBtn;
    public Button aiConfirmBtn;

    [Header("Finished")]
    public GameUIFinishedScenarioPanel finishedScenarioInfo;
    public GameUIFinishedSinglePlayerPanel finishedSinglePlayerInfo;
    public GameUIFinishedMultiplayerPanel finishedMultiplayerInfo;

    Game game;
    /// <summary>
    /// Changed only through OnSelectedBoardEntity; button handlers read it at click time and
    /// Refresh reads it every frame.
    /// </summary>
    BoardEntity selectedBoardEntity;

    /// <summary>
    /// Set by the event handlers and cleared at the start of Refresh.
    /// </summary>
    bool isDirty = false;

    private void Awake() {
        instance = this;

        // Stays hidden until Game_onStateChanged activates the HUD for a bound game.
        gameObject.SetActive(false);

        shipInfo.gameObject.SetActive(false);
        turnInfo.gameObject.SetActive(false);
        HideTurn();

        selectionShipInfoBtn.onClick.AddListener(delegate {
            MiroRix.UI.WindowManager.instance.OpenWindowOverlay<BoardEntityInfoWindow>(new BoardEntityInfoWindowParams() { boardEntity = selectedBoardEntity } );
        });

        useLastSelectionBtn.onClick.AddListener(delegate {
            // The key is built from mode and board size, so an 8 by 10 board ends in "8x10". The
            // second plus is a unary plus on boardLength, so this key equals the one checked when
            // placement begins.
            string myLastPlacementStr = PlayerPrefs.GetString("myStartingEntities_" + Game.instance.settings.mode + "_" + Game.instance.settings.boardWidth + "x" + + Game.instance.settings.boardLength, string.Empty);
            // With no saved layout the click does nothing. Otherwise the saved player id (0 if
            // absent) and the entity list go to the board to be placed for Player.me.
            if(myLastPlacementStr.Length > 0) {
                JSONWrapper json = new JSONWrapper(myLastPlacementStr);
                int playerId = json.GetInt("playerId", 0);
                List<BoardEntity> boardEntities = new List<BoardEntity>();
                json.Get<BoardEntity>("entities", ref boardEntities);


                Game.instance.board.PlaceBoardEntitiesByReference(Player.me, playerId, boardEntities);
            }

        });

        randomisePlacementBtn.onClick.AddListener(delegate {
            game.board.RandomlyPlaceBoardEntities(Player.me);
        });

        startGameBtn.onClick.AddListener(delegate {
            game.CompletePlacement();
        });

        activateBtn.onClick.AddListener(delegate {
            // The button is hidden at once and Refresh recomputes it next frame. The entity is
            // passed before OnSelectedBoardEntity(null) clears the selection; swapping these calls
            // would pass null.
            activateBtn.gameObject.SetActive(false);
            game.ActivateBoardEntity(selectedBoardEntity);
            OnSelectedBoardEntity(null);
        });

		retreatBtn.onClick.AddListener(delegate {
            // Same order as activate: act on the selection, then clear it.
            retreatBtn.gameObject.SetActive(false);
			game.RetreatBoardEntity(selectedBoardEntity);
			OnSelectedBoardEntity(null);
		});

		revealBtn.onClick.AddListener(delegate {
			revealBtn.gameObject.SetActive(false);
			game.RevealBoardEntityBySearcherPreMove(selectedBoardEntity);
			OnSelectedBoardEntity(null);
		});

		closeShipInfoBtn.onClick.AddListener(delegate {
            OnSelectedBoardEntity(null);
        });

        doneBtn.onClick.AddListener(delegate {
            CompleteTurnAction();
        });

        aiConfirmBtn.onClick.AddListener(delegate {
            // This button is shown only for AI games in DEV builds.
            AILogic.ConfirmMove();
        });

        replayLastMoveBtn.onClick.AddListener(delegate {
            game.ReplayLastMove();
        });

        menuBtn.onClick.AddListener(delegate {
            MiroRix.UI.WindowManager.instance.OpenWindowOverlay<GamePausedWindow>();
        });
    }

    private void Me_onMultiplayerMatchesUpdated(List<MultiplayerGameInfo> arg1, List<MultiplayerGameInfo> arg2) {
        
    }

    public void Init(Game game) {
        this.game = game;
		// Each Init adds these handlers, so a second Init without Uninit would run them twice per
		// event.
		game.onStateChanged += Game_onStateChanged;
		game.onSubmitTurnAction += Game_onSubmitTurnAction;

		game.board.onMySelectionUpdated += Board_onMySelectionUpdated;

		// Panels are bound to players by slot id.
		player1Panel.Init(game, game.players[PlayerId.PLAYER_ONE]);
        player2Panel.Init(game, game.players[PlayerId.PLAYER_TWO]);

		// The per-turn buttons start hidden; from then on Refresh decides them.
		activateBtn.gameObject.SetActive(false);
        retreatBtn.gameObject.SetActive(false);
		revealBtn.gameObject.SetActive(false);
        doneBtn.gameObject.SetActive(false);

        // Calling both handlers directly makes the HUD match the state and selection the game
        // already has, without waiting for an event.
        Game_onStateChanged(game.state);
        Board_onMySelectionUpdated();
    }

    public void Uninit() {
        game.onStateChanged -= Game_onStateChanged;
        game.onSubmitTurnAction -= Game_onSubmitTurnAction;

        game.board.onMySelectionUpdated -= Board_onMySelectionUpdated;

        // The end panels write the AI's closing line into this chat box, so it is cleared here.
        player2Panel.chatBox.Reset();

        gameObject.SetActive(false);
    }

    public void CompleteTurnAction() {
        game.SubmitTurnAction();
        isDirty = true;
    }

    private void Game_onSubmitTurnAction() {
        doneBtn.gameObject.SetActive(false);
        // Resetting the input turn sequence and the selection makes the next action start from
        // nothing.
        InputManager.instance.ResetCurrentTurnSequence();

        OnSelectedBoardEntity(null);
    }

    private void Board_onMySelectionUpdated() {
        // Start and randomise are complementary: Start shows only once every entity is placed, and
        // randomise shows while any entity remains.
        startGameBtn.gameObject.SetActive(Game.instance.board.GetUnplacedSelectionEntities(Player.me).Count == 0);
        randomisePlacementBtn.gameObject.SetActive(Game.instance.board.GetUnplacedSelectionEntities(Player.me).Count > 0);
        // Deselects once every entity of the selected type has been placed, for example right
        // after the last one of that type goes onto the board.
        if(selectedBoardEntity != null && Game.instance.board.GetUnplacedSelectionEntities(Player.me, selectedBoardEntity.type).Count == 0) {
            OnSelectedBoardEntity(null);
        }
        isDirty = true;
    }

    private void Game_onStateChanged(Game.State state) {
        gameObject.SetActive(true);

        // All four root screens are hidden first, so only the one matching the state ends up
        // visible.
        gameSelectionUI.SetActive(false);
        gameWaitingForOpponentToJoinUI.SetActive(false);
        gameInProgressUI.SetActive(false);
        gameFinishedUI.SetActive(false);

        // A panel appears only when its slot holds a player with an id of 0 or more.
        player1Panel.gameObject.SetActive(game.players[PlayerId.PLAYER_ONE] != null && game.players[PlayerId.PLAYER_ONE].id >= 0);
        player2Panel.gameObject.SetActive(game.players[PlayerId.PLAYER_TWO] != null && game.players[PlayerId.PLAYER_TWO].id >= 0);
        switch(state) {
            case Game.State.PLACEMENT:
                gameSelectionUI.SetActive(true);
                selectionShipInfo.SetActive(false);

                // Board_onMySelectionUpdated turns Start back on once everything is placed; Init
                // calls it right after this handler.
                startGameBtn.gameObject.SetActive(false);

                // Offered only when a layout was saved for this mode and board size.
                useLastSelectionBtn.gameObject.SetActive(PlayerPrefs.GetString("myStartingEntities_" + Game.instance.settings.mode + "_" + Game.instance.settings.boardWidth + "x" + Game.instance.settings.boardLength, string.Empty).Length > 0);
                break;
            case Game.State.WAITING_FOR_OPPONENT_TO_JOIN:
                gameWaitingForOpponentToJoinUI.SetActive(true);
                turnInfoTitleLbl.text = "Waiting for opponent";
                break;
            case Game.State.IN_PROGRESS:
                // Re-binds player two's panel once the game holds more than one player.
                if(game.players.Count > 1) {
                    player2Panel.Init(game, game.players[PlayerId.PLAYER_TWO]);
                }
                gameInProgressUI.SetActive(true);
                break;
            case Game.State.FINISHED:
                // The three end panels are hidden, then one is picked by game type. Multiplayer
                // games get the multiplayer panel, AI games with a scenario id above -1 get the
                // scenario panel, and other AI games get the single-player panel; any other type
                // shows none.
                finishedScenarioInfo.gameObject.SetActive(false);
                finishedSinglePlayerInfo.gameObject.SetActive(false);
                finishedMultiplayerInfo.gameObject.SetActive(false);
                switch(game.settings.type) {
                    case Game.Type.MULTIPLAYER:
                        finishedMultiplayerInfo.Activate(game);
                        break;
                    case Game.Type.AI:
                        if(game.settings.scenarioId > -1) {
                            finishedScenarioInfo.Activate(game);
                        } else {
                            finishedSinglePlayerInfo.Activate(game);
                        }
                        break;
                }
                gameFinishedUI.SetActive(true);
                break;
        }
        isDirty = true;
    }

    public void OnSelectedBoardEntity(BoardEntity entity) {
        selectedBoardEntity = entity;
        isDirty = true;
    }

	private void Update() {
        // Refresh runs every frame whether or not isDirty is set.
        Refresh();
	}

	void Refresh() {
        // Does nothing until Init has bound a game.
        if(game == null) {
            return;
        }

        isDirty = false;
        // Each frame starts with hidden info boxes, hidden flagged buttons and a visible menu
        // button. The branches below turn on what applies, and the flags are applied together at
        // the end, while revealBtn is set directly.
        shipInfo.SetActive(false);
        turnInfo.SetActive(false);

        bool showDoneBtn = false;
        bool showRetreatBtn = false;
        bool showActivateBtn = false;
        revealBtn.gameObject.SetActive(false);

        bool showReplayLastMoveBtn = false;
        bool showMenuBtn = true;
        bool showAiConfirmBtn = false;

		switch (game.state) {
            case Game.State.PLACEMENT:
                showMenuBtn = true;
                turnInfoTitleLbl.text = "Fleet deployment";
                selectionInstructionLbl.text = string.Empty;
                // With a ship selected, its details replace the instructions; with none, the
                // instructions show only while something is left to place.
                if (selectedBoardEntity != null) {
                    selectionShipInfo.SetActive(true);
                    selectionShipTitleLbl.text = selectedBoardEntity.GetName();
                    selectionShipBodyLbl.text = selectedBoardEntity.GetDescription();
                } else {
                    selectionShipInfo.SetActive(false);
                    if(Game.instance.board.GetUnplacedSelectionEntities(Player.me).Count > 0) {
                        selectionInstructionLbl.text = ScriptLocalization.Get("Selection_Instructions");
                    }
                }
                break;
            case Game.State.WAITING_FOR_OPPONENT_TO_JOIN:
                showMenuBtn = true;
                break;
            case Game.State.IN_PROGRESS:
                if(game.IsMyTurn()) {
					if (!game.isProcessingTurnAction) {
						if (selectedBoardEntity != null) {
                            // Once the current turn action holds something, only Done is offered,
                            // so the move must be finished before another ship is inspected.
                            if (game.currentTurnAction == null || game.currentTurnAction.IsEmpty()) {
								if (shipInfo.activeSelf == false) {
									shipInfo.SetActive(true);
									if(selectedBoardEntity.owner == Player.me) {
										// Own ships get a "(Hidden)" tag while the opponent cannot
										// see them. Retreat and activate appear only when the game
										// allows them for this ship.
										shipInfoTitleLbl.text = selectedBoardEntity.GetName() + (selectedBoardEntity.owner == Player.me && !selectedBoardEntity.CanPlayerSee(Player.me.GetOpponent()) ? " <size=22>(Hidden)</size>" : string.Empty);
										shipInfoBodyLbl.text = selectedBoardEntity.GetDescription();
                                    
										if(Game.instance.CanBoardEntityRetreat(selectedBoardEntity)) {
											showRetreatBtn = true;
										}
										if(Game.instance.CanBoardEntityActivate(selectedBoardEntity)) {
											showActivateBtn = true;
										}
									} else {
                                    
                                        // Enemy ships the player cannot see yet show only generic
                                        // text.
                                        if(!selectedBoardEntity.CanPlayerSee(Player.me)) {
                                            shipInfoTitleLbl.text = "UNKNOWN SHIP";
                                            shipInfoBodyLbl.text = "You don't have visibility of this enemy ship yet";
                                        } else { 
                                            shipInfoTitleLbl.text = selectedBoardEntity.GetName().ToUpper();
                                            shipInfoBodyLbl.text = selectedBoardEntity.GetDescription();
                                        }

                                        // Shown directly here after being hidden at the top of the
                                        // frame.
                                        if(Game.instance.CanBeRevealedBySearcherPreMove(selectedBoardEntity)) {
											revealBtn.gameObject.SetActive(true);
                                        }
                                    }
								}
							} else {
                                showDoneBtn = true;
                            }
						} else {
							// Replay is offered only between turns: after some turn has happened
							// and before a new one has begun.
							showReplayLastMoveBtn = (Game.instance.previousTurn != null && Game.instance.currentTurn == null);
							showMenuBtn = true;
							if (turnInfo.activeSelf == false) {
								turnInfo.SetActive(true);
                                SetTurn(true);
								turnInfoTitleLbl.text = "Your turn";
								int playerTurnsLeft = Game.instance.GetPlayersTurnsLeftUntilAutoDefeat();
								// Warnings start at three turns left. A value of 1 gives the red
								// "must attack this turn" line, and 2 or 3 give an orange line
								// such as "within 2 turns".
								if (playerTurnsLeft <= 3) {
									if (playerTurnsLeft == 1) {
										turnInfoTitleLbl.text += " <size=-6><#ff0000>(Passivity Alert!)</color></size>" + "\n<size=-14>You must attack a ship this turn!</size>";
									} else {
										turnInfoTitleLbl.text += " <size=-6><#ff7700>(Passivity Alert!)</color></size>" + "\n<size=-14>You need to attack a ship within " + playerTurnsLeft + " turn" + (playerTurnsLeft == 1 ? string.Empty : "s") + ".</size>";
									}
								}

								// The three optional follow-up prompts also show Done, so the turn
								// can end without using them. A prompt type not listed here keeps
								// the previous body text.
								switch (game.currentMovePromptType) {
									case Game.MovePromptType.ALL:
										turnInfoBodyLbl.text = "Select a ship to move";
										break;
									case Game.MovePromptType.ANOTHER_FIGHTER_MOVE:
										turnInfoBodyLbl.text = "You may move another Fighter ship this turn";
										showDoneBtn = true;
										break;
									case Game.MovePromptType.CHOOSE_FIGHTER_RETREAT:
										turnInfoBodyLbl.text = "Select a Fighter to retreat from the battle";
										break;
									case Game.MovePromptType.LIGHT_FIGHTER_MINEFIELD_RESOLUTION:
										turnInfoBodyLbl.text = "Your Light Fighter must continue on";
										break;
									case Game.MovePromptType.MOVE_SEARCHER:
										turnInfoBodyLbl.text = "You may also move the activated Searcher this turn";
										showDoneBtn = true;
										break;
									case Game.MovePromptType.ACTIVATE_SEARCHER:
										turnInfoBodyLbl.text = "You may also activate the Searcher that you moved this turn";
										showDoneBtn = true;
										break;
								}

							}
						}

					}

				} else {
					// On the opponent's turn a waiting message shows, and AI games in DEV builds
					// also get a button to confirm the AI's move. While a turn action is
					// processing, only the title is updated and turnInfo stays hidden.
					if (!game.isProcessingTurnAction) {
						turnInfo.SetActive(true);
                        SetTurn(false);

                        turnInfoTitleLbl.gameObject.SetActive(true);
						turnInfoTitleLbl.text = "Waiting for opponent";
						turnInfoBodyLbl.text = string.Empty;

                        if(game.settings.type == Game.Type.AI && ResourceSingleton<DoomstarSettings>.Instance.buildType == DoomstarSettings.BuildType.DEV) {
                            showAiConfirmBtn = true;
                        }
					} else {
						turnInfoTitleLbl.text = "Waiting for opponent";
					}
					showMenuBtn = true;
				}


				break;
			case Game.State.FINISHED:
                // Scenario games report mission success or failure by comparing winningPlayerId
                // with Player.me; every other game reads "Game over!". The turn arrows are cleared
                // in both cases.
                if(game.settings.type == Game.Type.AI && game.settings.scenarioId > -1) {
                    if(game.winningPlayerId == Player.me.id) {
                        turnInfoTitleLbl.text = "Mission success!";
                    } else {
                        turnInfoTitleLbl.text = "Mission failed.";
                    }
                }else {
                    turnInfoTitleLbl.text = "Game over!";
                }
                
                HideTurn();
                break;
		}

        doneBtn.gameObject.SetActive(showDoneBtn);
        retreatBtn.gameObject.SetActive(showRetreatBtn);
		activateBtn.gameObject.SetActive(showActivateBtn);
        replayLastMoveBtn.gameObject.SetActive(showReplayLastMoveBtn);
        menuBtn.gameObject.SetActive(showMenuBtn);
        aiConfirmBtn.gameObject.SetActive(showAiConfirmBtn);
    }

    void HideTurn() {
        // The off arrows are only ever cleared here; SetTurn drives only the on arrows.
        myTurnArrowOn.SetActive(false);
        myTurnArrowOff.SetActive(false);
        theirTurnArrowOn.SetActive(false);
        theirTurnArrowOff.SetActive(false);
    }

    void SetTurn(bool isMyTurn) {
        // The arrows follow player slots rather than the local player. As player two on my turn,
        // theirTurnArrowOn lights and myTurnArrowOn turns off.
        if(Player.me.id == PlayerId.PLAYER_ONE) {
            myTurnArrowOn.SetActive(isMyTurn);
            theirTurnArrowOn.SetActive(!isMyTurn);
        } else {
            theirTurnArrowOn.SetActive(isMyTurn);
            myTurnArrowOn.SetActive(!isMyTurn);
        }
    }
}

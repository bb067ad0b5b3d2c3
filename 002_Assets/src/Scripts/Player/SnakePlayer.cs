/*
 * Runs one snake in a networked grid game: the body is a doubly linked chain of segments that
 * moves one tile per step and is reconciled with the server's updates. Update sets mMoveFlag from
 * MoveSpeed, then runs growth, the step (MovementLocal for the local player, MovementOther for
 * remote ones) and per-frame smoothing, in that order. Server data comes in through ClientPlayer
 * callbacks wired in Initialize, and ResetForPool unhooks them so a pooled object can be reused.
 * Size changes go through a single pending mChangingSegment that is spliced in or removed over
 * several frames. ShadowPositionList holds body tiles for head checks and collisions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

using Ralradex.Snake;
using Ralradex.Snake.Client;
using Ralradex.Snake.Effect;

public class SnakePlayer : MonoBehaviour
{
	/// <summary>
	/// World distance between neighbouring segment centres. Step lengths, spacing and growth
	/// thresholds are all measured in this unit.
	/// </summary>
	public const float SegmentSize = 1f;
	public const float TILE_SIZE = 1f;
	/// <summary>
	/// Half a tile. Tile centres sit at this offset from whole coordinates, and the turn highlight
	/// is placed this far ahead of the step target.
	/// </summary>
	public const float TILE_HSIZE = 0.5f;
	public const float SEGMENT_HEIGHT = 0.5f;
	public const float DIE_ANIMATION_DURATION = 1f;
	public const int SNAKE_STARTING_LENGTH = 3;
	/// <summary>
	/// Swipe threshold in screen pixels. A touch that moves no more than this on both axes counts
	/// as a tap, not a swipe.
	/// </summary>
	public const float TouchInputSensitivity = 20.0f;
	public const float MouseInputSensitivity = 10.0f;
	public const string MapBorderTag = "Map Border";

	public static readonly Vector3 PLAYER_NAME_OFFSET = new Vector3(0, 1.5f, 0);
	/// <summary>
	/// Added to the head position, plus one move direction, to get the SmoothDamp target for the
	/// local player's camera.
	/// </summary>
	public static readonly Vector3 CameraOffset = new Vector3(1.85f, 14.07f, -11.21f);

	/// <summary>
	/// Half-width in tiles of the empty area CheckSpawnSpot requires around a spawn cell.
	/// FindSpawnSpot also keeps one more tile of margin from the grid edge.
	/// </summary>
	private const int SPAWN_SPACE_HSIZE = 4;
	/// <summary>
	/// Grid cells per side used by FindSpawnSpot. WORLD_OFFSET shifts cell indices so the grid is
	/// centred on the origin. For example, col 5 gives 5 + 0.5 - 15 = -9.5.
	/// </summary>
	private const int WORLD_GRID_SIZE = 30;
	private const float WORLD_OFFSET = 15f;

	/// <summary>
	/// Event codes looked up in the client player's per-tick event data during a step.
	/// </summary>
	private const byte DirChangeEvent = 1;
	private const byte ResurrectionEvent = 3;

	// SFX
	public AudioClip DieSound;
	public AudioClip CollisionSound;
	public AudioClip[] EatFoodSounds;
	public AudioClip[] WaterSplashSounds;
	public AudioClip TurboSound;
	private AudioSource mAudioSource;
	/// <summary>
	/// Round-robin index into EatFoodSounds, advanced by AnimateEatFood.
	/// </summary>
	private int mEatFoodSoundIndex;

	public GameObject NameTextPrefab;

	/// <summary>
	/// Prefabs for head (0), body (1) and tail (2). Initialize fills them from skin ids, and
	/// ResetForPool clears them.
	/// </summary>
	public GameObject[] SnakeSkin = new GameObject[3];

	/// <summary>
	/// First node of the chain. Next links run toward the tail and Prev links toward the head.
	/// </summary>
	private SnakeSegment mSnakeHead;
	/// <summary>
	/// The one segment being grown in or shrunk out. While growing it knows its neighbours, but
	/// they do not link to it until ConnectChangingSegment. While shrinking it is the node before
	/// the tail and is still linked.
	/// </summary>
	private SnakeSegment mChangingSegment;
	private int mSizeChangeType; // 1: Upsizing, -1: Downsizing, 0: No change
	private BoxCollider mHeadCollider;

	/// <summary>
	/// Length that UpdateSnakeGrowth works toward, one segment at a time. -1 means no change is
	/// pending.
	/// </summary>
	private int mTargetSnakeLength = -1;
	/// <summary>
	/// Length as reported by the server, before clamping to maxSnakeLength. The score multiplier is
	/// computed from this value.
	/// </summary>
	private int mInternalLength;
	/// <summary>
	/// Displayed segment count. DoGrowSnake raises it as soon as a segment starts sliding in.
	/// </summary>
	private int mSnakeLength;

	private SnakeEffectManager mEffectMgr;

	private Material mBaseMaterial;
	private Material mColorMaterial;
	private Transform mCameraTransform;
	/// <summary>
	/// Direction of the coming steps. Local input sets it in TryDirection, and remote data sets it
	/// on deserialize. TurnTo copies it to the head at the next step.
	/// </summary>
	private Vector3 mMoveDirection = new Vector3(1, 0, 0);
	private bool mTouchBegin;
	private Vector3 mStartMousePosition = Vector2.zero;
	private UserCommandMgr mCommandManager;
	private Plane mGroundPlane;
	/// <summary>
	/// Turbo request as bit flags, one bit from the keyboard and one from the touch button. Any set
	/// bit sends turbo as 1 in OnSendCommand.
	/// </summary>
	private TurboInputFlags mTurbo;

	private Transform mTileHilight;
	/// <summary>
	/// Buffered input direction waiting for TryDirection. None means nothing is queued.
	/// </summary>
	private SnakeDirection mSnakeDirection = SnakeDirection.None;

	/// <summary>
	/// Starts as an empty lambda so Die can invoke it without a null check. ResetForPool restores
	/// the same empty handler.
	/// </summary>
	public event PlayerEvent OnPlayerGameOver = a => { };
	public event PlayerEvent OnSnakeTurned;
	public event PlayerEvent OnPlayerDestroyed;
	public event PlayerEvent OnScoreChanged;
	public static event PlayerEvent OnPlayerSpawned;

	/// <summary>
	/// CheckCollider looks up each collider's last hit time here. A collider with no entry is
	/// reported as a hit at once.
	/// </summary>
	private Dictionary<Collider, float> mColliderHits = new Dictionary<Collider, float>();

	private bool mGameOver;
	private int mScore;
	private int mScoreMultiplier = 1;
	private int mPlayerColorIndex;
	private TextMeshProUGUI mNameText;
	private RectTransform mNameTransform;
	private Vector3 mCameraVelocity = Vector3.zero;

	/// <summary>
	/// Tile position the head reaches on the next step. The step logic advances it by one segment,
	/// and it is what OnSendCommand reports.
	/// </summary>
	private Vector3 mSyncEndPosition;
	private double mPing;

	/// <summary>
	/// Running totals for SyncInterval's average gap between received updates, reset on each
	/// Initialize.
	/// </summary>
	private float mSyncInterval = 0f;
	private float mSyncIntervalTotal = 0f;
	private float mSyncIntervalCount = 0f;

	/// <summary>
	/// Rank from the server, or -1 before the first update. Die shows it as rank + 1.
	/// </summary>
	private int mRoomRanking = -1;
	private ClientPlayer mClientPlayer;
	private int mFoodEaten;
	private int mCoinPickups;
	private float mGameStartTime;
	private float mTurboDuration;
	private List<PlayerStats> mKillList;

	/// <summary>
	/// Steps per second. MoveSpeed is its reciprocal, so 4 steps per second gives 0.25 seconds per
	/// step.
	/// </summary>
	private float mMoveSpeedPerSec = 4.0f;

	/// <summary>
	/// Millisecond time of the last step, taken from Time.time. Update compares it against
	/// MoveSpeed * 1000 to decide when the next step is due.
	/// </summary>
	private int mLastMoveTime;
	/// <summary>
	/// Tick of the last applied step, matched against the ticks of the client player's event data.
	/// </summary>
	private int mMoveTick;
	/// <summary>
	/// Point the head is lerped toward each frame in CheckMovePosition. It is set past the step
	/// target so the head keeps moving between steps.
	/// </summary>
	private Vector3 mMovePosition;
	/// <summary>
	/// Set after a full snapshot rebuild so the next step does not run the normal tick or advance
	/// handling.
	/// </summary>
	private bool mResetSnake;
	/// <summary>
	/// Set by OnDie. InterpolateMovement then calls Die on the next step frame instead of moving.
	/// </summary>
	private bool mDying;
	/// <summary>
	/// Cleared when a turn is accepted and set again by TurnTo, so at most one turn is taken per
	/// step.
	/// </summary>
	private bool mInputFlag = true;

	/// <summary>
	/// Body tile positions, tail first, with step targets appended after them. CheckCollision and
	/// CheckHeadPosition read it. An empty list means there is no data, and UpdateShadowPosition
	/// then leaves it empty.
	/// </summary>
	public List<Vector3> ShadowPositionList = new List<Vector3>();

	/// <summary>
	/// Scratch vectors shared by all instances and the static helpers. Their values only last
	/// within a single call.
	/// </summary>
	private static Vector3 sHelperVec1;
	private static Vector3 sHelperVec2;
	private static Vector2 sHelperVec2_1;
	private static Vector2 sHelperVec2_2;

	public float MoveSpeed { get { return 1f / mMoveSpeedPerSec; } }
	/// <summary>
	/// Scales how far past the sync point mMovePosition is placed. At 4 steps per second it is
	/// 4.25, so the per-frame lerp with Time.deltaTime starts at about 4.25 units per second.
	/// </summary>
	public float Interpolation_Smoothing { get { return mMoveSpeedPerSec + MoveSpeed; } }

	public bool isLocal { get { return mClientPlayer.IsLocal; } }

	public SnakeSegment snakeHead { get { return mSnakeHead; } }
	/// <summary>
	/// Walks the chain from the head, costing one pass per call. A segment still growing in is not
	/// reached, because its Prev does not link to it yet.
	/// </summary>
	public SnakeSegment snakeTail
	{
		get
		{
			SnakeSegment segment = mSnakeHead;
			while (segment.Next != null)
			{
				segment = segment.Next;
			}
			return segment;
		}
	}
	public int snakeLength { get { return mSnakeLength; } }
	/// <summary>
	/// The larger of the displayed and target length. A target of -1 therefore yields the current
	/// length.
	/// </summary>
	public int upcomingSnakeLength { get { return mTargetSnakeLength < mSnakeLength ? mSnakeLength : mTargetSnakeLength; } }
	public Vector3 moveDirection { get { return mMoveDirection; } }
	public int score
	{
		get { return mScore; }
		// Pushes the value to the HUD only for the local player, and only when it actually
		// changes.
		set
		{
			if (mScore != value)
			{
				mScore = value;
				if (isLocal)
				{
					GameGUI.hudScore = mScore;
				}
			}
		}
	}
	public float turboDuration { get { return mTurboDuration; } }
	public bool gameOver { get { return mGameOver; } }
	public float ping { get { return (float)mPing; } }
	public int ownerID { get; private set; }
	public Vector3 lastSyncPosition { get { return mSyncEndPosition; } }
	public float lastSyncTime { get { return mLastSyncing; } }
	public TextMeshProUGUI nameText { get { return mNameText; } }

	public string KillerID
	{
		get		{	return mKillerID;	}
	}
	public SnakeDeathCause DeathCause
	{
		get		{	return mDeathCause;	}
	}

	internal ClientPlayer clientPlayer { get { return mClientPlayer; } }
	public int roomRanking {  get { return mRoomRanking; } }
	public int MoveTick
	{
		set { mMoveTick = value; }
		get { return mMoveTick; }
	}

	public Material BaseMaterial { get { return mBaseMaterial; } }
	public Material ColorMaterial { get { return mColorMaterial; } }
	public SnakeEffectManager EffectManager { get { return mEffectMgr; } }
	public int PlayerColor { get { return mPlayerColorIndex; } }

	public delegate void FindSpawnSpotResult(Vector3 position, Vector3 direction, object userData);
	public delegate void PlayerEvent(SnakePlayer player);

	/// <summary>
	/// Returns the object to a reusable state. OnPlayerDestroyed fires first, while the state is
	/// still intact. The method then unhooks every callback Initialize attached, destroys the
	/// highlight and effects, kills tweens, destroys segments and clears per-game fields. mNameText
	/// must already exist.
	/// </summary>
	public void ResetForPool()
	{
		if (OnPlayerDestroyed != null)
		{
			OnPlayerDestroyed(this);
			OnPlayerDestroyed = null;
		}

		if (mClientPlayer != null)
		{
			// Die reports coin pickups when the game ends, so only a local game still in progress
			// is reported here.
			if (mClientPlayer.IsLocal && !mGameOver && mCoinPickups > 0)
			{
				SnakeEvent.OnCoinTransaction(CoinTransactionType.PLAY, mCoinPickups, string.Empty);
			}

			mClientPlayer.OnNetDeserialize = null;
			mClientPlayer.OnNetSerialize = null;
			mClientPlayer.OnSendCommand = null;
			mClientPlayer.OnDie = null;
			mClientPlayer.OnLeave -= OnDisconnected;
			mClientPlayer.OnSnakeEatsFood -= OnSnakeEatsFood;
			mClientPlayer.OnPickupCoin -= OnSnakePickupGold;
			mClientPlayer.OnPlayerRankUpdate -= OnPlayerRankUpdate;
			mClientPlayer.OnSwitchActorID -= OnSwitchActorID;
			mClientPlayer.OnKill -= OnKill;
			mClientPlayer.OnScorerChange -= OnClientScoreChange;

			if (mClientPlayer.IsLocal)
			{
				// Removes the same turbo button listeners Initialize added for the local player.
				var listener = GameGUI.instance.TurboButton.GetComponent<PointerEventListener>();
				listener.OnDown.RemoveListener(OnActivateTurbo);
				listener.OnUp.RemoveListener(OnDeactivateTurbo);
			}

			mClientPlayer = null;
		}

		if (mCommandManager != null)
		{
			mCommandManager.FlushCommands();
		}

		NetworkManager.OnDisconnected -= OnDisconnected;

		if (mTileHilight != null)
		{
			GameObject.Destroy(mTileHilight.gameObject);
			mTileHilight = null;
		}

		if (mEffectMgr != null)
		{
			mEffectMgr.Destroy();
			mEffectMgr = null;
		}

		// Kills tweens whose id is this object, such as the water-fall sequences, without running
		// them to completion.
		DOTween.Kill(this, false);

		DestroySnakeSegments();

		for (int i = SnakeSkin.Length - 1; i >= 0; i--)
		{
			SnakeSkin[i] = null;
		}

		OnPlayerGameOver = a => { };
		OnSnakeTurned = null;
		OnScoreChanged = null;

		mBaseMaterial = null;
		mColorMaterial = null;

		mNameText.gameObject.SetActive(false);
		mGameOver = false;
		mScore = 0;
		mPlayerColorIndex = 0;
		mDying = false;

		ownerID = 0;
		mMoveTick = 0;

		ShadowPositionList.Clear();
		mSnakeDirection = SnakeDirection.None;

		ResetGameStats();
	}

	/// <summary>
	/// Index 0 is +z, 1 is +x, 2 is -z and 3 is -x, so opposite directions are two indices apart.
	/// Deserialize reads index bytes into it, and DirectionToByte maps vectors back to these
	/// indices.
	/// </summary>
	private static Vector3[] Byte2Directions = new Vector3[] { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };

	public string GetDebugInfo()
	{
		return string.Format("{0}, {1}, length: {2}, target length: {3}", mNameText.text, mClientPlayer.ID, mSnakeLength, mTargetSnakeLength);
	}

	#region MonoBehaviour Methods
	private static string[] SpawnSpot_LayerNames = { "Snake Head", "Snake Body" };
	private static int SpawnSpot_LayerMask;

	/// <summary>
	/// Stores the spawn-check layer mask in a static field shared by the static spawn helpers,
	/// resets the local transform and caches the main camera.
	/// </summary>
	void Awake()
	{
		SpawnSpot_LayerMask = LayerMask.GetMask(SnakePlayer.SpawnSpot_LayerNames);

		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		mCameraTransform = Camera.main.transform;
	}

	void Update()
	{
		// Decides whether a step is due this frame. At 4 steps per second a step runs once 250 ms
		// have passed since mLastMoveTime.
		mMoveFlag = (int)(Time.time * 1000) - mLastMoveTime >= MoveSpeed * 1000;
		if (isLocal && mMoveFlag)
		{
			// The local player runs queued food, coin and score events on every step frame, even
			// after game over or before the head exists.
			ProcessGameEvent();
		}

		if (mGameOver || mSnakeHead == null)
		{
			return;
		}

		if (mClientPlayer.IsLocal)
		{
			if (mTurbo != TurboInputFlags.None)
			{
				mTurboDuration += Time.deltaTime;
			}
			InputUpdate();
		}
		else if (mSnakeHead != null && !mGameOver)
		{
			// To improve performance, see if some objects for 
			// other players can be deactivated or disabled
			bool sleepMe = false;
			float timeDelta = Time.time - mLastSyncing;

			// Remote snakes with stale data are handed to the pool cache. This happens after 2
			// seconds of silence, or after 0.5 seconds when the local player is outside this
			// snake's sync area.
			if (timeDelta > 2f)
			{
				// If a player has no messages for over 2 seconds, deactivate it
				sleepMe = true;
			}
			else if (timeDelta >= 0.5f && !InsideSyncArea())
			{
				// If a player hasn't received a message for over 1/2 second
				// and it's not inside the spatial sync area, deactivate it
				sleepMe = true;
			}

			if (sleepMe)
			{
				PlayerManager.CachePlayer(this);
				return;
			}
		}

		// Order matters: growth adjusts the chain, the step moves the target, and then
		// UpdateMovement smooths the head and lays out the body.
		UpdateSnakeGrowth();
		InterpolateMovement();
		UpdateMovement();

		if (isLocal)
		{
			// The camera eases toward a point one tile ahead of the head over about 0.3 seconds.
			mCameraTransform.localPosition = Vector3.SmoothDamp(
				mCameraTransform.localPosition,
				mSnakeHead.Position + mMoveDirection + CameraOffset,
				ref mCameraVelocity, 0.3f, Mathf.Infinity, Time.deltaTime);
		}
	}
	#endregion

	/// <summary>
	/// Changes length by one segment at a time and animates a pending one before starting the next.
	/// For example, with length 4 and target 6, DoGrowSnake raises the length to 5 and the segment
	/// slides in over frames. Then 6 is reached and the target is reset to -1.
	/// </summary>
	private void UpdateSnakeGrowth()
	{
		if (mGameOver)
		{
			return;
		}

		if (mChangingSegment == null)
		{
			if (mTargetSnakeLength != -1)
			{
				if (mSnakeLength < mTargetSnakeLength)
				{
					DoGrowSnake();
				}
				else if (mSnakeLength > mTargetSnakeLength)
				{
					DoShrinkSnake();
				}

				// Checked after the change, so the target is cleared on the same frame the length
				// reaches it.
				if (mSnakeLength == mTargetSnakeLength)
				{
					mTargetSnakeLength = -1;
				}
			}
		}
		else
		{
			UpdateChangingSegment();
		}
	}

	/// <summary>
	/// Places a growing segment halfway along the Manhattan path between its neighbours, following
	/// prev's direction backwards first. For example, prev at (5,5) heading +x and next at (4,3)
	/// gives a half path of 1.5: 1 unit back along x to (4,5), then 0.5 toward next, giving
	/// (4,4.5). It then takes next's direction and uses next's position as the turn point.
	/// </summary>
	private void SetSegmentPosition(SnakeSegment segment, SnakeSegment prev, SnakeSegment next)
	{
		Vector2 delta = SnakeUtil.GetXZ(next.Position - prev.Position);
		Vector2 deltaAbs = new Vector2(Mathf.Abs(delta.x), Mathf.Abs(delta.y));
		float deltaMagnitude = deltaAbs.x + deltaAbs.y;
		float halfSnakeSize = deltaMagnitude * 0.5f;
		Vector2 mask = SnakeUtil.GetXZ(prev.Direction);
		Vector2 absMask = new Vector2(Mathf.Abs(prev.Direction.x), Mathf.Abs(prev.Direction.z));
		Vector2 prevDirMask = Vector2.Scale(absMask, deltaAbs);
		float distanceToPrev = Mathf.Min(prevDirMask.x + prevDirMask.y, halfSnakeSize);
		Vector2 newPos = SnakeUtil.GetXZ(prev.Position) - mask * distanceToPrev;
		float prevDistance = halfSnakeSize - distanceToPrev;
		if (prevDistance > 0)
		{
			Vector2 invMask = new Vector2(absMask.y, absMask.x);
			Vector2 dir = Vector2.Scale(invMask, delta).normalized;
			newPos += dir * prevDistance;
		}
		segment.Position = SnakeUtil.ToXZ(newPos);
		// If the midpoint lies on prev's straight run, the segment copies prev's direction and
		// turn point. Otherwise it is past the corner.
		segment.Direction = prevDistance <= 0 ? prev.Direction : next.Direction;
		segment.TurnedAt = prevDistance <= 0 ? prev.TurnedAt : next.Position;
	}

	/// <summary>
	/// A growing segment stays at the midpoint until the path to its Prev reaches one segment, then
	/// snaps and is linked in. A shrinking one pulls the tail (Next) toward Prev at twice the move
	/// speed until they are one segment apart, then it is unlinked and destroyed.
	/// </summary>
	private void UpdateChangingSegment()
	{
		if (mSizeChangeType > 0)
		{
			float distanceToPrev;
			if (mChangingSegment.Direction != mChangingSegment.Prev.Direction)
			{
				// When directions differ, the distance is measured through Prev's turn point, so
				// the path length around the corner is used.
				distanceToPrev =
					Vector3.Distance(mChangingSegment.Position, mChangingSegment.Prev.TurnedAt) +
					Vector3.Distance(mChangingSegment.Prev.Position, mChangingSegment.Prev.TurnedAt);
			}
			else
			{
				distanceToPrev = Vector3.Distance(mChangingSegment.Position, mChangingSegment.Prev.Position);
			}

			SetSegmentPosition(mChangingSegment, mChangingSegment.Prev, mChangingSegment.Next);
			mChangingSegment.Controller.UpdateSegmentModel(mChangingSegment, mSnakeHead, mChangingSegment.Prev, mChangingSegment.Next);

			if (distanceToPrev >= SegmentSize)
			{
				UpdateSegmentPosition(mChangingSegment, mChangingSegment.Prev, SegmentSize);
				ConnectChangingSegment();
			}
		}
		else if (mSizeChangeType < 0)
		{
			sHelperVec1 = mChangingSegment.Prev.Position - mChangingSegment.Next.Position;
			float distanceToNext = Mathf.Abs(sHelperVec1.x) + Mathf.Abs(sHelperVec1.z);
			// Manhattan gap shrinks by 2 × speed × deltaTime but never goes below one segment. For
			// example, a gap of 2 at speed 4 with a deltaTime of 0.05 becomes 1.6.
			distanceToNext = Mathf.Max(SegmentSize, distanceToNext - mMoveSpeedPerSec * Time.deltaTime * 2);

			UpdateSegmentPosition(mChangingSegment.Next, mChangingSegment.Prev, distanceToNext);

			if (distanceToNext <= SegmentSize)
			{
				mChangingSegment.Next.Controller.UpdateSegmentModel(mChangingSegment.Next, mSnakeHead, mChangingSegment.Prev, null);
				// The effect manager is notified while the segment is still in the chain, before
				// it is unlinked.
				OnSegmentDestroyed(mChangingSegment);
				mChangingSegment.Prev.Next = mChangingSegment.Next;
				mChangingSegment.Next.Prev = mChangingSegment.Prev;
				mChangingSegment.Destroy();
				mChangingSegment = null;
				mSizeChangeType = 0;
			}
		}
	}

	/// <summary>
	/// Finishes a growth: the changing segment already points at its neighbours, so only the
	/// neighbours' links need setting.
	/// </summary>
	private void ConnectChangingSegment()
	{
		mChangingSegment.Prev.Next = mChangingSegment;
		mChangingSegment.Next.Prev = mChangingSegment;

		OnSegmentAdded(mChangingSegment);
		mChangingSegment = null;
		mSizeChangeType = 0;
	}

	/// <summary>
	/// With NormalCtrl, touch runs first and keyboard input is added on top, then clamped.
	/// Otherwise the joystick axes are rounded to -1, 0 or 1. The result is buffered and then tried
	/// at once.
	/// </summary>
	private void InputUpdate()
	{
		float dirX = 0, dirZ = 0;

		if (GameManager.instance.NormalCtrl)
		{
			TouchInputUpdate(ref dirX, ref dirZ);
			KeyboardInputUpdate(ref dirX, ref dirZ);
		}
		else
		{
			dirX = Mathf.Round(ETCInput.GetAxis("Horizontal"));
			dirZ = Mathf.Round(ETCInput.GetAxis("Vertical"));
		}

		AddDirection(SnakeCommonUtil.ToSnakeDirection(dirX, dirZ));
		TryDirection();
	}

	/// <summary>
	/// Drops input while a turn is waiting for its step, any value at or past the four valid
	/// direction indices, and repeats of the buffered value.
	/// </summary>
	private void AddDirection(SnakeDirection targetDirt)
	{
		if (!mInputFlag)
		{
			return;
		}

		// not right direction
		if ((int)targetDirt >= Byte2Directions.Length)
		{
			return;
		}

		if (targetDirt == mSnakeDirection)
		{
			return;
		}
		mSnakeDirection = targetDirt;
	}

	/// <summary>
	/// Takes the buffered direction and clears the buffer. It rejects no change and reversal
	/// (indices two apart, such as 0 and 2). An accepted turn only changes mMoveDirection here, and
	/// the head turns on the next step in TurnTo.
	/// </summary>
	private void TryDirection()
	{
		if (mSnakeDirection == SnakeDirection.None)
		{
			return;
		}

		SnakeDirection dirt = mSnakeDirection;
		mSnakeDirection = SnakeDirection.None;

		SnakeDirection currentDirt = SnakeCommonUtil.ToSnakeDirection(mSnakeHead.Direction.x, mSnakeHead.Direction.z);

		if (dirt != currentDirt && Mathf.Abs((int)dirt - (int)currentDirt) != 2)
		{
			mInputFlag = false;

			mMoveDirection = SnakePlayer.ByteToDirection((byte)dirt);
			DOTween.Kill(mTileHilight, false);
			mTileHilight.gameObject.SetActive(true);
			Vector3 tileCenter = Vector3.zero;
			SnakeUtil.WorldPositionToTileCenter(ref tileCenter, mSnakeHead.Position);
			// The highlight sits half a tile ahead of the next step target, facing the new
			// direction and flat (zero z scale) before it grows.
			mTileHilight.localPosition = mSyncEndPosition + mMoveDirection * TILE_HSIZE;
			mTileHilight.localRotation = Quaternion.LookRotation(mMoveDirection);
			mTileHilight.localScale = new Vector3(TILE_SIZE, TILE_SIZE, 0);

			// Captures the target at turn time, because mSyncEndPosition keeps advancing before
			// the tween callback runs.
			var endPos = mSyncEndPosition;

			// The highlight grows over 0.5 seconds, then shrinks over 0.3 seconds while sliding
			// 2.5 tiles ahead, and then hides. The id lets the next turn kill this sequence.
			mTileHilight.DOScaleZ(TILE_SIZE, 0.5f).OnComplete(() =>
			{
				DOTween.Sequence()
				.SetId(mTileHilight)
				.Append(mTileHilight.DOScaleZ(0, 0.3f))
				.Join(mTileHilight.DOLocalMove(endPos + mMoveDirection * TILE_SIZE * 2.5f, 0.3f))
				.OnComplete(() =>
				{
					mTileHilight.gameObject.SetActive(false);
				});
			});
		}
	}

	/// <summary>
	/// Each touch not over UI is tracked from Began. A later Moved or Ended beyond the threshold
	/// becomes a swipe along its larger axis. For example, a delta of (35, -12) gives dirX = 1.
	/// Clearing mTouchBegin makes one swipe yield one turn.
	/// </summary>
	private void TouchInputUpdate(ref float dirX, ref float dirZ)
	{
		if (Input.touchCount == 0)
		{
			return;
		}

		Touch touch;

		for (int i = 0; i < Input.touchCount; i++)
		{
			touch = Input.GetTouch(i);

			// ignore UGUI
			if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(touch.fingerId))
			{
				continue;
			}

			if (touch.phase == TouchPhase.Began)
			{
				mStartMousePosition = touch.position;
				mTouchBegin = true;
			}
			else if (mTouchBegin)
			{
				if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Moved)
				{
					Vector2 delta = new Vector2(touch.position.x - mStartMousePosition.x, touch.position.y - mStartMousePosition.y);
					float absX = Mathf.Abs(delta.x);
					float absY = Mathf.Abs(delta.y);

					if (absX <= TouchInputSensitivity && absY <= TouchInputSensitivity)
					{
						if (touch.phase == TouchPhase.Ended)
						{
							// tap
							GetDirectionFromSnake(touch.position, ref dirX, ref dirZ);
						}
						// Returns instead of continuing, so a short drag stops the examination of
						// any later touches this frame.
						return;
					}

					if (absX > absY)
					{
						dirX = delta.x < 0 ? -1 : 1;
						dirZ = 0;
					}
					else
					{
						dirZ = delta.y < 0 ? -1 : 1;
						dirX = 0;
					}

					mTouchBegin = false;
				}
			}
		}
	}

	/// <summary>
	/// Left wins over right and up wins over down. The values are added to what touch produced and
	/// then clamped to -1 to 1. Space only sets or clears the keyboard turbo bit, leaving the touch
	/// bit alone.
	/// </summary>
	private void KeyboardInputUpdate(ref float dirX, ref float dirZ)
	{
		if (Input.GetKey(KeyCode.LeftArrow))
		{
			dirX -= 1;
		}
		else if (Input.GetKey(KeyCode.RightArrow))
		{
			dirX += 1;
		}

		if (Input.GetKey(KeyCode.UpArrow))
		{
			dirZ += 1;
		}
		else if (Input.GetKey(KeyCode.DownArrow))
		{
			dirZ -= 1;
		}

		// Turbo
		if (Input.GetKey(KeyCode.Space))
		{
			mTurbo |= TurboInputFlags.Keyboard;
		}
		else
		{
			mTurbo &= ~TurboInputFlags.Keyboard;
		}

		dirX = Mathf.Clamp(dirX, -1, 1);
		dirZ = Mathf.Clamp(dirZ, -1, 1);
	}

	/// <summary>
	/// Mouse version of the swipe and tap logic, with a 10 pixel threshold. Here the drag continues
	/// while button 0 is held.
	/// </summary>
	private void MouseInputUpdate(ref float dirX, ref float dirZ)
	{
		// ignore UGUI
		if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
		{
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			mStartMousePosition = Input.mousePosition;
			mTouchBegin = true;
		}
		else if (mTouchBegin)
		{
			if (Input.GetMouseButtonUp(0) || Input.GetMouseButton(0))
			{
				Vector3 delta = Input.mousePosition - mStartMousePosition;
				float absX = Mathf.Abs(delta.x);
				float absY = Mathf.Abs(delta.y);

				if (absX <= MouseInputSensitivity && absY <= MouseInputSensitivity)
				{
					if (Input.GetMouseButtonUp(0))
					{
						GetDirectionFromSnake(Input.mousePosition, ref dirX, ref dirZ);
					}
					return;
				}

				if (absX > absY)
				{
					dirX = delta.x < 0 ? -1 : 1;
					dirZ = 0;
				}
				else
				{
					dirZ = delta.y < 0 ? -1 : 1;
					dirX = 0;
				}

				mTouchBegin = false;
			}
		}
	}

	/// <summary>
	/// Turns a tap into a turn toward the tapped ground point. Taps within one segment of the
	/// head's line of travel are ignored. For example, moving +x with a tap offset of (3,2) gives
	/// signs (1,1). X matches the current direction and is cleared, so the result is (0,1), a turn
	/// toward +z.
	/// </summary>
	private void GetDirectionFromSnake(Vector3 screenPoint, ref float dirX, ref float dirZ)
	{
		Ray ray = GameManager.mainCamera.ScreenPointToRay(screenPoint);
		float distance;

		// Intersects the tap ray with the y = 0 plane set up in Initialize.
		mGroundPlane.Raycast(ray, out distance);
		Vector3 targetPoint = ray.GetPoint(distance);

		dirX = targetPoint.x - mSnakeHead.Position.x;
		dirZ = targetPoint.z - mSnakeHead.Position.z;

		if (Mathf.Abs(dirX * mMoveDirection.z) <= SegmentSize && Mathf.Abs(dirZ * mMoveDirection.x) <= SegmentSize)
		{
			dirX = dirZ = 0;
			return;
		}

		if (dirX < 0)
		{
			dirX = -1;
		}
		else if (dirX > 0)
		{
			dirX = 1;
		}
		else
		{
			dirX = 0;
		}
		if (dirZ < 0)
		{
			dirZ = -1;
		}
		else if (dirZ > 0)
		{
			dirZ = 1;
		}
		else
		{
			dirZ = 0;
		}

		// Cancels the axis along which the tap points the same way (difference about 0) or the
		// opposite way (about 2) as the head. Only a perpendicular turn can remain.
		float a = Mathf.Abs(mSnakeHead.Direction.x - dirX);
		float b = Mathf.Abs(mSnakeHead.Direction.z - dirZ);

		if (a >= 1.9f || a <= 0.1f)
		{
			dirX = 0;
		}
		if (b >= 1.9f || b <= 0.1f)
		{
			dirZ = 0;
		}

		float adirX = Mathf.Abs(dirX);
		float adirZ = Mathf.Abs(dirZ);

		// If both components are still 1, the tie goes to z.
		if (adirX > adirZ)
		{
			dirZ = 0;
		}
		else
		{
			dirX = 0;
		}
	}

	/// <summary>
	/// Debug outline of the tile whose corner is at (x, z), drawn for 5 seconds in the scene view.
	/// </summary>
	private void DrawTile(float x, float z)
	{
		Vector3 p1, p2;

		p1 = new Vector3();
		p2 = new Vector3();

		p1.Set(x, 0, z);
		p2.Set(x + TILE_SIZE, 0, z);
		Debug.DrawLine(p1, p2, Color.blue, 5f);

		p1.Set(x + TILE_SIZE, 0, z);
		p2.Set(x + TILE_SIZE, 0, z + TILE_SIZE);
		Debug.DrawLine(p1, p2, Color.blue, 5f);

		p1.Set(x + TILE_SIZE, 0, z + TILE_SIZE);
		p2.Set(x, 0, z + TILE_SIZE);
		Debug.DrawLine(p1, p2, Color.blue, 5f);

		p1.Set(x, 0, z + TILE_SIZE);
		p2.Set(x, 0, z);
		Debug.DrawLine(p1, p2, Color.blue, 5f);
	}

	/// <summary>
	/// Wraps SnakeSegment.Initialize. The material fields are passed by reference, so Initialize
	/// can set them for the segments created later.
	/// </summary>
	private SnakeSegment CreateSegment(SnakeSegment prevSegment, Vector3 position, GameObject segmentModel, Vector3 direction, Transform container)
	{
		SnakeSegment segment = new SnakeSegment();

		segment.Initialize(prevSegment, segmentModel, position, direction, container, mPlayerColorIndex, ref mBaseMaterial, ref mColorMaterial);

		return segment;
	}

	#region Initialize Methods
	/// <summary>
	/// Runs on first spawn and on each respawn. Callbacks are hooked only when mClientPlayer is
	/// null. The stream supplies, in order: length, speed, a direction index, x, z and then the
	/// segment data read by DeserializeSegments. A new chain is built, or an existing one is moved
	/// and resized.
	/// </summary>
	public void Initialize(ClientPlayer player, int playerColor, int[] snakeSkinIds, NetStream streamReader)
	{
		// Initialize is called after the player is respawned
		if (mClientPlayer == null)
		{
			ownerID = player.ID;
			mClientPlayer = player;
			mClientPlayer.OnNetDeserialize = OnDeserializePlayer;
			mClientPlayer.OnNetSerialize = OnNetSerializePlayer;
			mClientPlayer.OnSendCommand = OnSendCommand;
			mClientPlayer.OnLeave += OnDisconnected;
			mClientPlayer.OnDie = OnDie;
			mClientPlayer.OnSnakeEatsFood += OnSnakeEatsFood;
			mClientPlayer.OnPickupCoin += OnSnakePickupGold;
			mClientPlayer.OnKill += OnKill;
			mClientPlayer.OnScorerChange += OnClientScoreChange;
			mClientPlayer.OnPlayerRankUpdate += OnPlayerRankUpdate;
			mClientPlayer.OnSwitchActorID += OnSwitchActorID;
			NetworkManager.OnDisconnected += OnDisconnected;

			if (mClientPlayer.IsLocal)
			{
				var listener = GameGUI.instance.TurboButton.GetComponent<PointerEventListener>();
				listener.OnDown.AddListener(OnActivateTurbo);
				listener.OnUp.AddListener(OnDeactivateTurbo);
			}
		}

		if (mEffectMgr == null)
		{
			mEffectMgr = new SnakeEffectManager();
			mEffectMgr.Initialize(this);
		}

		mAudioSource = GetComponent<AudioSource>();
		// Remote snakes play at a fifth of the local volume. PlaySound and the other one-shots
		// reuse this volume.
		mAudioSource.volume = mClientPlayer.IsLocal ? 1f : 0.2f;

		SnakeSkin[0] = SnakeAssets.FindSkinPrefabById(SnakeParts.Head, snakeSkinIds[0]);
		SnakeSkin[1] = SnakeAssets.FindSkinPrefabById(SnakeParts.Body, snakeSkinIds[1]);
		SnakeSkin[2] = SnakeAssets.FindSkinPrefabById(SnakeParts.Tail, snakeSkinIds[2]);

		int snakeLength = (int)streamReader.ReadNext();

		mInternalLength = snakeLength;
		// Setting the target equal to the length lets UpdateSnakeGrowth find no change and reset
		// it to -1.
		mTargetSnakeLength = snakeLength;

		SetMoveSpeedPerSec((float)streamReader.ReadNext());
		mMoveDirection = Byte2Directions[(byte)streamReader.ReadNext()];
		mSyncEndPosition = Vector3.zero;
		mSyncEndPosition.x = (float)streamReader.ReadNext();
		mSyncEndPosition.z = (float)streamReader.ReadNext();
		mPlayerColorIndex = playerColor;

		mLastSyncing = Time.time;

		mSyncInterval = 0f;
		mSyncIntervalCount = 0f;
		mSyncIntervalTotal = 0f;

		bool snakeWaCreated = false;

		if (mSnakeHead == null)
		{
			snakeWaCreated = true;
			CreateSnake(snakeLength, mSyncEndPosition, mMoveDirection);
		}
		else
		{
			// Respawn
			mSnakeHead.Position = mSyncEndPosition;
			mSnakeHead.Direction = mMoveDirection;
			if (mInternalLength != snakeLength)
			{
				ResizeSnake(snakeLength);
			}
		}

		DeserializeSegments(streamReader);

		mMoveTick = 0;
		// Backdated by one step, so the first Update after spawning takes a step at once.
		mLastMoveTime = (int)(Time.time * 1000 - MoveSpeed * 1000);

		// things for local player
		mMovePosition = mSyncEndPosition;

		if (mClientPlayer.IsLocal)
		{
			mTouchBegin = false;
			mTurbo = TurboInputFlags.None;
			mCameraVelocity = Vector3.zero;
			mCameraTransform.localPosition = mSnakeHead.Position + CameraOffset;
			GameGUI.hudScore = 0;
			GameGUI.instance.ScoreMultiplier.text = "x1";
			ResetGameStats();
			mRoomRanking = -1;
			mGameStartTime = Time.realtimeSinceStartup;
			mGroundPlane = new Plane(Vector3.up, Vector3.zero);
			if (mCommandManager == null)
			{
				mCommandManager = new UserCommandMgr();
			}

			GameObject highlightTilePrefab = Resources.Load<GameObject>("highlightTile");
			// ResetForPool destroys this instance, so a new highlight is created for each local
			// spawn.
			mTileHilight = GameObject.Instantiate<GameObject>(highlightTilePrefab).transform;
			mTileHilight.SetParent(transform, false);
			mTileHilight.gameObject.SetActive(false);
		}

		CreateNameText(mClientPlayer.NickName, mSyncEndPosition + PLAYER_NAME_OFFSET);

		if (snakeWaCreated)
		{
			// Fires only when the chain was newly created, not when an existing snake respawns.
			if (OnPlayerSpawned != null)
			{
				OnPlayerSpawned(this);
			}
		}

		if (isLocal)
		{
			SnakeEvent.OnLocalPlayerReady(this);
		}
	}

	/// <summary>
	/// Lays the segments back from the head, one unit apart, against the direction. For example, a
	/// head at (0.5,0,0.5) heading +z with length 3 gives (0.5,0,-0.5) and (0.5,0,-1.5). The head
	/// skin goes first, the tail skin last and body skins between.
	/// </summary>
	private void CreateSnake(int length, Vector3 headPosition, Vector3 direction)
	{
		mInternalLength = length;
		mSnakeLength = length;
		UpdateScoringMultiplier();
		Vector3 curPos = headPosition;
		Vector3 delta = direction * SegmentSize;
		GameObject curSegment;
		Transform container = transform;

		SnakeSegment prevSegment = null;
		for (int i = 0; i < length; i++)
		{
			if (mSnakeHead == null)
			{
				curSegment = SnakeSkin[0];
			}
			else if (i == mSnakeLength - 1)
			{
				curSegment = SnakeSkin[2];
			}
			else
			{
				curSegment = SnakeSkin[1];
			}

			SnakeSegment segment = CreateSegment(prevSegment, curPos, curSegment, mMoveDirection, container);

			if (mSnakeHead == null)
			{
				mSnakeHead = segment;
				mHeadCollider = mSnakeHead.Model.GetComponent<BoxCollider>();
			}
			curPos -= delta;
			prevSegment = segment;
		}
		UpdateTurboEffect();
	}
	#endregion

	/// <summary>
	/// Growing inserts body segments right behind the head, capped at maxSnakeLength. Their
	/// positions come later from the segment data. Shrinking calls Downsize until the length
	/// matches. mInternalLength keeps the uncapped value.
	/// </summary>
	private void ResizeSnake(int newLength)
	{
		SnakeSegment segment = mSnakeHead.Next;
		mInternalLength = newLength;

		if (mSnakeLength < newLength)
		{
			if (newLength > NetworkManager.Client.maxSnakeLength)
			{
				newLength = NetworkManager.Client.maxSnakeLength;
			}
			while (mSnakeLength < newLength)
			{
				// Each new node goes ahead of the one inserted before it, so the old chain stays
				// attached behind them.
				SnakeSegment newSegment = CreateSegment(mSnakeHead, Vector3.zero, SnakeSkin[1], mMoveDirection, mSnakeHead.ModelTransform.parent);
				newSegment.Next = segment;
				segment.Prev = newSegment;
				segment = newSegment;
				mSnakeLength++;
			}
		}
		else
		{
			while (mSnakeLength > newLength)
			{
				Downsize();
			}
		}
		UpdateScoringMultiplier();
	}

	/// <summary>
	/// Rebuilds body positions from the head. Straight segments sit one unit behind their Prev. A
	/// segment with a pending corner sits on its approach to the turn point. For example, with the
	/// turn at (5,5), approaching along +x and Prev at (5,5.4), it lands at (4.4,5), keeping the
	/// path length at 1.
	/// </summary>
	private void ReinitializeSegments()
	{
		mSnakeHead.Position = mSyncEndPosition;
		mSnakeHead.Direction = mMoveDirection;

		SnakeSegment prevSegment = mSnakeHead;
		for (SnakeSegment segment = mSnakeHead.Next; segment != null; segment = segment.Next)
		{
			if (segment.Corner == null)
			{
				segment.Position = prevSegment.Position - prevSegment.Direction * SegmentSize;
				segment.Direction = prevSegment.Direction;
			}
			else
			{
				Vector3 diff = prevSegment.Position - segment.Corner.TurnAt;
				if (segment.Corner.CurrentDirection.x != 0)
				{
					segment.Position.x = segment.Corner.TurnAt.x - segment.Corner.CurrentDirection.x * (1 - Mathf.Abs(diff.z));
					segment.Position.z = segment.Corner.TurnAt.z;
				}
				else
				{
					segment.Position.x = segment.Corner.TurnAt.x;
					segment.Position.z = segment.Corner.TurnAt.z - segment.Corner.CurrentDirection.z * (1 - Mathf.Abs(diff.x));
				}
				segment.Direction = segment.Corner.CurrentDirection;
			}
			prevSegment = segment;
		}
	}

	#region Movement Methods
	/// <summary>
	/// Per frame, this lerps the head and moves the name label. When the head passes its pending
	/// turn point, it snaps to it, passes the turn down the chain and takes the new direction. The
	/// body and models are then laid out.
	/// </summary>
	void UpdateMovement()
	{
		if (mGameOver)
		{
			return;
		}

		CheckMovePosition();
		mNameTransform.position = mSnakeHead.Position + PLAYER_NAME_OFFSET;

		if (mSnakeHead.Corner != null)
		{
			CornerSegment corner = mSnakeHead.Corner;
			Vector3 pos = mSnakeHead.Position;
			// A turn onto the z axis means travel is along x, so x is compared with the turn
			// point, and the z branch below is the mirror of it.
			if (corner.TurnDirection.z != 0)
			{
				if ((corner.CurrentDirection.x > 0 && pos.x >= corner.TurnAt.x) ||
					(corner.CurrentDirection.x < 0 && pos.x <= corner.TurnAt.x))
				{
					pos.x = corner.TurnAt.x;
					mSnakeHead.Position = pos;
					PassTurnInfoToNextSegment(mSnakeHead);
				}
			}
			else
			{
				if ((corner.CurrentDirection.z > 0 && pos.z >= corner.TurnAt.z) ||
					(corner.CurrentDirection.z < 0 && pos.z <= corner.TurnAt.z))
				{
					pos.z = corner.TurnAt.z;
					mSnakeHead.Position = pos;
					PassTurnInfoToNextSegment(mSnakeHead);
				}
			}

			// PassTurnInfoToNextSegment clears the head's Corner, so a null here means the turn
			// just completed.
			if (mSnakeHead.Corner == null)
			{
				mSnakeHead.Direction = mMoveDirection = corner.TurnDirection;
				mSnakeHead.TurnedAt = corner.TurnAt;
			}
		}

		UpdateSegmentPositions();
		UpdateSegmentModels();
	}
	#endregion

	#region
	/// <summary>
	/// Manhattan distance in the xz plane. The y value is ignored.
	/// </summary>
	private static float TravelDistance(Vector3 start, Vector3 end)
	{
		return Mathf.Abs(end.x - start.x) + Mathf.Abs(end.z - start.z);
	}

	/// <summary>
	/// Returns the tile centre under position. It returns the centre one segment further back when
	/// that centre is still ahead along direction and there is no Prev, or Prev is within 0.9 of
	/// it. The ref parameters are only read.
	/// </summary>
	private static Vector3 GetTileCenterBehind(ref Vector3 position, ref Vector3 direction, Vector3? prevSegmentPosition)
	{
		Vector3 tileCenter = Vector3.zero;
		SnakeUtil.WorldPositionToTileCenter(ref tileCenter, position);
		bool adjust = false;

		if (direction.x != 0)
		{
			if (direction.x * (tileCenter.x - position.x) > 0)
			{
				if (!prevSegmentPosition.HasValue || TravelDistance(tileCenter, prevSegmentPosition.Value) <= 0.9f)
				{
					adjust = true;
				}
			}
		}
		else
		{
			if (direction.z * (tileCenter.z - position.z) > 0)
			{
				if (!prevSegmentPosition.HasValue || TravelDistance(tileCenter, prevSegmentPosition.Value) <= 0.9f)
				{
					adjust = true;
				}
			}
		}

		return adjust ? (tileCenter - direction * SegmentSize) : tileCenter;
	}

	/// <summary>
	/// Each body segment follows its Prev at one segment. The tail is held in place while a segment
	/// is being inserted or more growth is pending, which leaves room for the new one.
	/// </summary>
	private void UpdateSegmentPositions()
	{
		for (SnakeSegment segment = mSnakeHead.Next; segment != null; segment = segment.Next)
		{
			if (segment.Next == null && mChangingSegment != null)
			{
				break;
			}
			if (segment.Next == null && mTargetSnakeLength != -1 && mTargetSnakeLength > mSnakeLength)
			{
				break;
			}
			UpdateSegmentPosition(segment, segment.Prev, SegmentSize);
		}
	}

	/// <summary>
	/// Refreshes models from head to tail and skips the tail under the same growth conditions. The
	/// node in front of a pending segment is given that segment as its next, so its model bends
	/// toward it.
	/// </summary>
	private void UpdateSegmentModels()
	{
		SnakeSegment segment = mSnakeHead;
		SnakeSegment prev = null;
		while (segment != null)
		{
			if (segment.Next == null && mChangingSegment != null && mSizeChangeType > 0)
			{
				break;
			}
			if (segment.Next == null && mTargetSnakeLength != -1 && mTargetSnakeLength > mSnakeLength)
			{
				break;
			}
			segment.Controller.UpdateSegmentModel(segment, mSnakeHead, prev, (mChangingSegment != null && mChangingSegment.Prev == segment) ? mChangingSegment : segment.Next);
			prev = segment;
			segment = segment.Next;
		}
	}

	/// <summary>
	/// Applies a segment's corner and hands a copy to the next segment. If the next one already has
	/// a corner, that one is pushed further back first, so turns ripple down the chain. The tail
	/// does not receive one while a segment is pending.
	/// </summary>
	private void PassTurnInfoToNextSegment(SnakeSegment segment)
	{
		if (segment.Next != null)
		{
			if (mChangingSegment == null || segment.Next.Next != null)
			{
				if (segment.Next.Corner != null)
				{
					PassTurnInfoToNextSegment(segment.Next);
				}
				segment.Next.Corner = segment.Corner.Copy();
			}
		}
		segment.TurnedAt = segment.Corner.TurnAt;
		segment.Direction = segment.Corner.TurnDirection;
		segment.Controller.OnTurned(segment);

		// Releases the corner to the pool, and each follower holds its own copy.
		CornerSegment.SpawnPool.Release(segment.Corner);
		segment.Corner = null;
	}

	/// <summary>
	/// X is checked first with a 0.8 threshold. Any vector not strongly along x or +z, including
	/// zero, maps to 2 (-z).
	/// </summary>
	public static byte DirectionToByte(Vector3 direction)
	{
		if (direction.x >= 0.8f)
		{
			return 1;
		}
		else if (direction.x <= -0.8f)
		{
			return 3;
		}
		else if (direction.z >= 0.8f)
		{
			return 0;
		}
		else
		{
			return 2;
		}
	}

	/// <summary>
	/// The value must be 0 to 3, because it indexes the four-entry table directly.
	/// </summary>
	public static Vector3 ByteToDirection(byte value)
	{
		return Byte2Directions[value];
	}
	#endregion

	/// <summary>
	/// Does nothing except on step frames. A dying snake calls Die at its next step instead of
	/// moving.
	/// </summary>
	private void InterpolateMovement()
	{
		if (!mMoveFlag)
		{
			return;
		}

		if (mDying)
		{
			Die();
			return;
		}

		if (isLocal)
		{
			MovementLocal();
		}
		else
		{
			MovementOther();
		}
	}

	/// <summary>
	/// True on frames where a step is due. It is set at the top of Update and read by
	/// InterpolateMovement.
	/// </summary>
	private bool mMoveFlag = false;

	/// <summary>
	/// Runs the food, coin, pickup and score events stored for the latest server tick, in that
	/// order.
	/// </summary>
	private void ProcessGameEvent()
	{
		int serverFrame = mClientPlayer.MaxMoveTick;

		mClientPlayer.ExecEventData(serverFrame, (byte)EventCode.SpawnFood);
		mClientPlayer.ExecEventData(serverFrame, (byte)EventCode.SpawnCoin);
		mClientPlayer.ExecEventData(serverFrame, (byte)EventCode.SnakePickupCoin);
		mClientPlayer.ExecEventData(serverFrame, (byte)EventCode.SnakeScore);
	}

	/// <summary>
	/// One local step at the latest server tick. Resurrection wins and drops all other event data.
	/// A shadow collision freezes the step. Otherwise the head snaps to the target, the direction
	/// event runs, then pickups and the turn, and the target advances one tile before the command
	/// is sent.
	/// </summary>
	private void MovementLocal()
	{
		// Player Events
		int serverFrame = mClientPlayer.MaxMoveTick;
		if (mClientPlayer.HasEventData(serverFrame, ResurrectionEvent))
		{
			mClientPlayer.ExecEventData(serverFrame, ResurrectionEvent);
			mClientPlayer.RemoveAllEventData();
			// The head restarts 0.8 segment behind the target so it slides into place.
			mSnakeHead.Position = mSyncEndPosition - mSnakeHead.Direction * SegmentSize * 0.8f;
			mMoveTick = serverFrame;
			mMovePosition = mSyncEndPosition;
			mLastMoveTime = (int)(Time.time * 1000);
			return;
		}

		if (CheckCollision())
		{
			mMoveTick = serverFrame;
			mMovePosition = mSyncEndPosition;
			mLastMoveTime = (int)(Time.time * 1000);
			return;
		}

		mSnakeHead.Position = mSyncEndPosition;
		if (mClientPlayer.HasEventData(serverFrame, DirChangeEvent))
		{
			mClientPlayer.ExecEventData(serverFrame, DirChangeEvent);
		}

		// After a snapshot rebuild, DeserializeLocalPlayer has already set mMoveTick, so it is
		// kept here.
		if (mResetSnake)
		{
			mResetSnake = false;
		}
		else
		{
			mMoveTick = serverFrame;
		}

		HitTest(mSyncEndPosition);
		TurnTo();
		// Computed from the old target before it advances, so the lerp aims
		// Interpolation_Smoothing segments past the tile just reached.
		mMovePosition = mSyncEndPosition + mSnakeHead.Direction * SegmentSize * Interpolation_Smoothing;
		mSyncEndPosition += mMoveDirection * SegmentSize;

		NetworkManager.Instance.SendCommandToServer();
		UpdateShadowPosition(mSyncEndPosition);
		mLastMoveTime = (int)(Time.time * 1000);
	}

	/// <summary>
	/// Replays a remote snake one tick at a time. A step runs only if a direction event exists for
	/// the next tick. When the server is ahead, the next step is due 50 ms later. For example, at
	/// 250 ms per step, the time is backdated by 200 ms.
	/// </summary>
	private void MovementOther()
	{
		int tick = mMoveTick + 1;
		int eventTick = -1;

		if ((eventTick = mClientPlayer.HasEventDataAtOrBeforeTick(tick, ResurrectionEvent)) != -1)
		{
			mClientPlayer.ExecEventData(eventTick, ResurrectionEvent);
			mClientPlayer.RemoveAllEventData();
			mSnakeHead.Position = mSyncEndPosition - mSnakeHead.Direction * SegmentSize * 0.8f;
			mMoveTick = eventTick;
			mMovePosition = mSyncEndPosition;
			mLastMoveTime = (int)(Time.time * 1000);
			return;
		}

		if (CheckCollision())
		{
			mMoveTick = tick;
			mMovePosition = mSyncEndPosition;
			mLastMoveTime = (int)(Time.time * 1000);
			return;
		}


		mSnakeHead.Position = mSyncEndPosition;
		if (mClientPlayer.HasEventData(tick, DirChangeEvent))
		{
			mClientPlayer.ExecEventData(tick, DirChangeEvent);

			// snake resize, reposition the head (otherwise there will be a lag)
			if (mResetSnake)
			{
				mMovePosition = mSyncEndPosition;
				HitTest(mSyncEndPosition);
				mResetSnake = false;
				mLastMoveTime = (int)(Time.time * 1000);
				return;
			}

			HitTest(mSyncEndPosition);

			TurnTo();

			mMovePosition = mSyncEndPosition + mSnakeHead.Direction * SegmentSize * Interpolation_Smoothing;
			mSyncEndPosition += mMoveDirection * SegmentSize;

			UpdateShadowPosition(mSyncEndPosition);
			mMoveTick = tick;
			if (mClientPlayer.MaxMoveTick > mMoveTick)
			{
				mLastMoveTime = (int)(Time.time * 1000 - MoveSpeed * 1000) + 50;
			}
			else
			{
				mLastMoveTime = (int)(Time.time * 1000);
			}
		}
		else
		{
			// Without an event, the head holds. The tick advances by one when less than 3 behind,
			// otherwise it jumps to one below the server's latest tick, and a retry follows 50 ms
			// later.
			if (mClientPlayer.MaxMoveTick > mMoveTick && (mClientPlayer.MaxMoveTick - mMoveTick < 3))
			{
				mMoveTick++;
			}
			else
			{
				mMoveTick = (mClientPlayer.MaxMoveTick - 1);
			}
			mMovePosition = mSnakeHead.Position;
			mLastMoveTime = (int)(Time.time * 1000 - MoveSpeed * 1000) + 50;
		}
	}

	/// <summary>
	/// Applies the buffered direction to the head at the current target, records the turn point,
	/// notifies listeners and unlocks input.
	/// </summary>
	private void TurnTo()
	{
		if (mMoveDirection != mSnakeHead.Direction)
		{
			mSnakeHead.TurnedAt = mSyncEndPosition;
			mSnakeHead.Direction = mMoveDirection;
			mSnakeHead.Controller.OnTurned(mSnakeHead);
			if (OnSnakeTurned != null)
			{
				OnSnakeTurned(this);
			}
		}
		mInputFlag = true;
	}

	/// <summary>
	/// Checks the exact target tile for food and coins. Food goes through the same handler as
	/// server events, and coins go through the local prediction path.
	/// </summary>
	private void HitTest(Vector3 position)
	{
		Food food = Food.GetByPosition(position);
		if (food != null)
		{
			OnSnakeEatsFood(mClientPlayer, food.ID);
		}

		Gold coin = Gold.GetByPosition(position);
		if (coin != null)
		{
			SnakePickupGold(mClientPlayer, coin.ID);
		}
	}

	/// <summary>
	/// Ignored after game over. A snake cached while asleep is reactivated and its label is placed
	/// at once. The first stream value is the tick.
	/// </summary>
	private void OnDeserializePlayer(NetStream stream)
	{
		if (mGameOver)
		{
			return;
		}

		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
			UpdateNamePositionImmediate(mSyncEndPosition);
		}

		int moveTick = (int)stream.ReadNext();
		stream.Skip(5);	// position, eventType, eventCount

		SyncInterval();

		if (isLocal)
		{
			int ping = NetworkManager.Client.loadBalancingPeer.RoundTripTime;
			// The lag icon shows at a round trip of 130 ms or more, red from 200 ms and yellow
			// otherwise.
			GameGUI.ShowLagIcon(ping >= 130, ping >= 200 ? Color.red : Color.yellow);
			DeserializeLocalPlayer(stream, moveTick);
		}
		else
		{
			DeserializeOtherPlayer(stream, moveTick);
		}
	}

	/// <summary>
	/// The head does not exist yet during Initialize's first read, so the turbo effect is only
	/// refreshed once it does.
	/// </summary>
	private void SetMoveSpeedPerSec(float speed)
	{
		mMoveSpeedPerSec = speed;
		if (mSnakeHead != null)
		{
			UpdateTurboEffect();
		}
	}

	/// <summary>
	/// Turbo shows when speed equals the base speed for this length times the turbo factor, within
	/// 0.01. For example, a base of 4 and a factor of 1.5 match 5.99 to 6.01. It always ends once
	/// the game is over.
	/// </summary>
	private void UpdateTurboEffect()
	{
		float baseSpeed = NetworkManager.Client.GetBaseSnakeSpeed(mSnakeLength);
		if (!mGameOver && Mathf.Abs(mMoveSpeedPerSec - baseSpeed * NetworkManager.Client.turboSpeedFactor) <= 0.01f)
		{
			mEffectMgr.Begin(SnakeEffectEvent.Turbo, mSnakeHead, mSnakeHead);
		}
		else
		{
			mEffectMgr.End(SnakeEffectEvent.Turbo);
		}
	}

	/// <summary>
	/// If the server's head tile is in the shadow list, or the list is empty, the prediction stands
	/// and only the length is taken. The segment data is skipped. Otherwise head, tick and
	/// direction are reset, the chain grows if needed and is rebuilt, and mResetSnake is set.
	/// </summary>
	private void DeserializeLocalPlayer(NetStream stream, int moveTick)
	{
		int snakeLength = (int)stream.ReadNext();
		SetMoveSpeedPerSec((float)stream.ReadNext());
		Vector3 direction = Byte2Directions[(byte)stream.ReadNext()];
		Vector3 position = Vector3.zero;
		position.x = (float)stream.ReadNext();
		position.z = (float)stream.ReadNext();

		if (CheckHeadPosition(position))
		{
			DeserializeSnakeLength(snakeLength);
			SkipSnakeSegmentsInStream(stream);
		}
		else
		{
			mMoveTick = moveTick;
			mMoveDirection = direction;
			mSyncEndPosition = position;
			mSnakeHead.Position = mSyncEndPosition;
			mSnakeHead.Direction = mMoveDirection;

			if (mInternalLength < snakeLength)
			{
				ResizeSnake(snakeLength);
			}
			DeserializeSegments(stream);

			mResetSnake = true;
		}
	}

	/// <summary>
	/// A server head exactly one tile from the displayed head, in a non-reversing direction, counts
	/// as a normal step and keeps the smoothing. Any other offset snaps the snake. Each axis is
	/// truncated to int before adding, so an offset of (0.9, 0) counts as 0.
	/// </summary>
	private void DeserializeOtherPlayer(NetStream stream, int moveTick)
	{
		int snakeLength = (int)stream.ReadNext();
		SetMoveSpeedPerSec((float)stream.ReadNext());
		Vector3 direction = Byte2Directions[(byte)stream.ReadNext()];
		Vector3 position = Vector3.zero;
		position.x = (float)stream.ReadNext();
		position.z = (float)stream.ReadNext();
		Vector3 dtPos = position - mSnakeHead.Position;
		int manhattanDistance = (int)Mathf.Abs(dtPos.x) + (int)Mathf.Abs(dtPos.z);

		if (manhattanDistance == 1 && CanMoveStep(mSnakeHead.Direction, dtPos))
		{
			mMoveDirection = direction;
			DeserializeSnakeLength(snakeLength);
			SkipSnakeSegmentsInStream(stream);
		}
		else
		{
			mMoveTick = moveTick;
			mMoveDirection = direction;
			mSyncEndPosition = position;
			mSnakeHead.Position = mSyncEndPosition;
			mSnakeHead.Direction = mMoveDirection;
			if (mInternalLength < snakeLength)
			{
				ResizeSnake(snakeLength);
			}
			DeserializeSegments(stream);

			mResetSnake = true;
		}
	}

	/// <summary>
	/// Appends only to a list that DeserializeSegments has already started, so an empty list stays
	/// empty.
	/// </summary>
	private void UpdateShadowPosition(Vector3 position)
	{
		if (ShadowPositionList.Count > 0)
		{
			ShadowPositionList.Add(position);
		}
	}

	/// <summary>
	/// Clamps to maxSnakeLength, trims the oldest shadow entries and sets the target. If more than
	/// one segment is missing, all but the last are grown at once and laid out, leaving one to
	/// animate.
	/// </summary>
	private void DeserializeSnakeLength(int newSnakeLength)
	{
		mInternalLength = newSnakeLength;

		if (newSnakeLength > NetworkManager.Client.maxSnakeLength)
		{
			newSnakeLength = NetworkManager.Client.maxSnakeLength;
		}

		if (ShadowPositionList.Count > 0)
		{
			int startIdx = Mathf.Max(mSnakeLength, newSnakeLength);
			// i rises while Count falls. For example, 10 entries with startIdx 5 lose 4 and leave
			// 6.
			for (int i = startIdx; i <= ShadowPositionList.Count + 1; i++)
			{
				ShadowPositionList.RemoveAt(0);
			}
		}

		mTargetSnakeLength = newSnakeLength;

		bool growingTooMuch = mTargetSnakeLength > mSnakeLength + 1;
		if (growingTooMuch)
		{
			while (mTargetSnakeLength > mSnakeLength + 1)
			{
				DoGrowSnake();
			}
			UpdateSegmentPositions();
			UpdateSegmentModels();
		}

		UpdateScoringMultiplier();
	}

	/// <summary>
	/// Consumes the turn count and, if it is non-zero, the packed turn array, keeping the stream in
	/// step with DeserializeSegments' layout.
	/// </summary>
	private void SkipSnakeSegmentsInStream(NetStream stream)
	{
		int turnCount = (byte)stream.ReadNext();
		if (turnCount > 0)
		{
			stream.ReadNext();
		}
	}

	/// <summary>
	/// Compares the step target with every player's shadow tiles, using Unity's tolerant Vector3
	/// equality. This snake's own list ends with its target, so one match is expected. A second own
	/// match, or any match on another player, counts as a hit.
	/// </summary>
	private bool CheckCollision()
	{
		int  cnt;
		foreach (SnakePlayer player in PlayerManager.Players)
		{
			cnt = 0;
			if (player.ShadowPositionList.Count == 0)
				continue;
			foreach (Vector3 pos in player.ShadowPositionList)
			{
				if (mSyncEndPosition == pos)
					cnt++;
			}
			if (player == this && cnt > 1)
			{
				return true;
			}
			else if (player != this && cnt > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Eases the head toward mMovePosition by a deltaTime fraction, then clamps it to 0 to MapWidth
	/// on x and 0 to MapHeight on z.
	/// </summary>
	private void CheckMovePosition()
	{
		mSnakeHead.Position = Vector3.Lerp(mSnakeHead.Position, mMovePosition, Time.deltaTime);

		if (mSnakeHead.Position.x <= 0)
		{
			mSnakeHead.Position.x = 0f;
		}

		if (mSnakeHead.Position.x >= MapManager.MapWidth)
		{
			mSnakeHead.Position.x = MapManager.MapWidth;
		}

		if (mSnakeHead.Position.z <= 0)
		{
			mSnakeHead.Position.z = 0f;
		}

		if (mSnakeHead.Position.z >= MapManager.MapHeight)
		{
			mSnakeHead.Position.z = MapManager.MapHeight;
		}
	}

	/// <summary>
	/// True when there is no shadow data or the position equals any shadow tile.
	/// </summary>
	public bool CheckHeadPosition(Vector3 position)
	{
		if (ShadowPositionList.Count == 0)
			return true;
		foreach (Vector3 pos in ShadowPositionList)
		{
			if (position == pos)
				return true;
		}
		return false;
	}

	/// <summary>
	/// turnTo is the step offset. It is rejected if it is not one of the four directions or is the
	/// reverse of the current one.
	/// </summary>
	private bool CanMoveStep(Vector3 currentDirection, Vector3 turnTo)
	{
		SnakeDirection currentDirt = SnakeCommonUtil.ToSnakeDirection(currentDirection.x, currentDirection.z);
		SnakeDirection turnToDirt = SnakeCommonUtil.ToSnakeDirection(turnTo.x, turnTo.z);

		if ((int)turnToDirt >= Byte2Directions.Length)
			return false;

		if (Mathf.Abs((int)turnToDirt - (int)currentDirt) == 2)
			return false;

		return true;
	}

	/// <summary>
	/// Applies a full snapshot using the same layout as Initialize. The chain only grows here,
	/// never shrinks.
	/// </summary>
	public void RebuildSnake(NetStream stream)
	{
		int snakeLength = (int)stream.ReadNext();
		SetMoveSpeedPerSec((float)stream.ReadNext());
		mMoveDirection = Byte2Directions[(byte)stream.ReadNext()];
		mSyncEndPosition.x = (float)stream.ReadNext();
		mSyncEndPosition.z = (float)stream.ReadNext();

		mSnakeHead.Direction = mMoveDirection;
		mSnakeHead.Position = mSyncEndPosition;
		if (mInternalLength < snakeLength)
		{
			ResizeSnake(snakeLength);
		}
		DeserializeSegments(stream);
	}

	/// <summary>
	/// Returns if the stream is empty, leaving the shadow list alone. Otherwise reads a turn count
	/// and, if any, an array: the first turnCount bytes are segment indices, followed by one bit
	/// per turn. Bit k is at byte turnCount + k/8, bit k%8, and 1 means Vector2DRight, 0
	/// Vector2DLeft. Each segment sits one unit behind its Prev. For example, [3, 0x01] turns
	/// segment 3 right.
	/// </summary>
	private void DeserializeSegments(NetStream stream)
	{
		if (stream.RemainingCount() == 0)
			return;

		ShadowPositionList.Clear();
		SnakeSegment segment = mSnakeHead.Next;
		int index = 1;

		int turnCount = (byte)stream.ReadNext();
		int nextBitIndex = -1;
		byte[] bits = null;
		int bitIndex = 0;
		if (turnCount > 0)
		{
			bits = (byte[])stream.ReadNext();
			nextBitIndex = bits[bitIndex];
		}

		byte bitValue;
		Vector3 direction = mMoveDirection;
		while (segment != null)
		{
			if (index == nextBitIndex)
			{
				bitValue = (byte)((bits[turnCount + bitIndex / 8] >> bitIndex % 8) & 0x1);
				direction = bitValue == 1 ? SnakeUtil.Vector2DRight(direction) : SnakeUtil.Vector2DLeft(direction);
				segment.Direction = direction;

				bitIndex++;
				if (bitIndex < turnCount)
				{
					nextBitIndex = bits[bitIndex];
				}
				else
				{
					nextBitIndex = -1;
				}
			}
			else
			{
				segment.Direction = direction;
			}
			// The tail keeps its position while a segment is pending, as in
			// UpdateSegmentPositions.
			if (segment.Next != null || mChangingSegment == null)
			{
				segment.Position = segment.Prev.Position - segment.Direction * SegmentSize;
			}
			if (segment.Direction != segment.Prev.Direction)
			{
				segment.Prev.TurnedAt = segment.Prev.Position;
				segment.TurnedAt = segment.Position;
			}
			// Inserting at the front leaves the list ordered tail first, and the head's target is
			// appended last.
			ShadowPositionList.Insert(0, segment.Position);
			segment = segment.Next;
			index++;
		}
		UpdateSegmentModels();

		// As for the shadow, it's better to let it know where it's headed.
		UpdateShadowPosition(mSyncEndPosition);
	}

	/// <summary>
	/// Writes four values: the direction as a SnakeDirection byte, the target x and z, and turbo as
	/// 1 or 0. Nothing is written after game over.
	/// </summary>
	private void OnSendCommand(NetStream stream)
	{
		if (!mGameOver)
		{
			stream.Append((byte)SnakeCommonUtil.ToSnakeDirection(mMoveDirection.x, mMoveDirection.z));
			stream.Append(mSyncEndPosition.x);
			stream.Append(mSyncEndPosition.z);
			stream.Append(mTurbo != TurboInputFlags.None ? (byte)1 : (byte)0);
		}
	}

	/// <summary>
	/// Queued commands are written only while alive, but they are flushed either way so none carry
	/// over.
	/// </summary>
	private void OnNetSerializePlayer(NetStream stream)
	{
		if (!mGameOver)
		{
			mCommandManager.SerializeCommands(stream);
		}
		mCommandManager.FlushCommands();
	}

	/// <summary>
	/// A turn onto the x axis happens at the next tile centre along z, and vice versa. The turn is
	/// refused when that point is on or past the map bounds.
	/// </summary>
	public bool CanMakeTurn(Vector3 direction)
	{
		float wcTurnAt;
		Rect mapBounds = GameManager.mapBounds;
		if (direction.x != 0)
		{
			wcTurnAt = GetTurningPoint(mSnakeHead.Position.z, mSnakeHead.Direction.z);
			if (wcTurnAt <= mapBounds.yMin || wcTurnAt >= mapBounds.yMax)
			{
				return false;
			}
		}
		else
		{
			wcTurnAt = GetTurningPoint(mSnakeHead.Position.x, mSnakeHead.Direction.x);
			if (wcTurnAt <= mapBounds.xMin || wcTurnAt >= mapBounds.xMax)
			{
				return false;
			}
		}
		return true;
	}

	public void TurnTo(Vector3 direction)
	{
		// Runs before any comparison, so the checks below use the adjusted vector.
		SnakeUtil.ValidateDirectionVector(ref direction);

		// Returns when the new direction shares a non-zero component with the current one, for
		// example already heading +x.
		if ((direction.x != 0 && mMoveDirection.x == direction.x) ||
			(direction.z != 0 && mMoveDirection.z == direction.z))
		{
			return;
		}

		Vector3 headPos = mSnakeHead.Position;
		Vector3 turningPos = new Vector3(headPos.x, 0, headPos.z);

		if (mMoveDirection.x != 0)
		{
			turningPos.x = GetTurningPoint(headPos.x, mMoveDirection.x);
		}
		else
		{
			turningPos.z = GetTurningPoint(headPos.z, mMoveDirection.z);
		}

		CornerSegment corner;
		// An existing corner is reused and retargeted unless it already turns the same way.
		if (mSnakeHead.Corner != null)
		{
			corner = mSnakeHead.Corner;
			if (corner.TurnDirection == direction)
			{
				return;
			}
		}
		else
		{
			corner = mSnakeHead.Corner = CornerSegment.SpawnPool.Spawn();
		}

		corner.TurnAt = turningPos;
		corner.CurrentDirection = mMoveDirection;
		corner.TurnDirection = direction;
	}

	/// <summary>
	/// A volume of 0 means the audio source's own volume.
	/// </summary>
	public void PlaySound(AudioClip clip, float volume = 0)
	{
		mAudioSource.PlayOneShot(clip, volume == 0 ? mAudioSource.volume : volume);
	}

	/// <summary>
	/// Returns the centre of the next tile along direction that is more than half a tile away. For
	/// example, at 3.2 moving +1, the first candidate is (int)3.7 + 0.5 = 3.5. It is only 0.3 away,
	/// so (int)4.0 + 0.5 = 4.5 is returned. The int cast truncates toward zero.
	/// </summary>
	private float GetTurningPoint(float curPosition, float direction)
	{
		float halfTileOffset = direction * TILE_HSIZE;
		float nextTileCenter = (float)((int)(curPosition + halfTileOffset)) + halfTileOffset;

		if (Mathf.Abs(nextTileCenter - curPosition) <= TILE_HSIZE)
		{
			return (float)((int)(nextTileCenter + halfTileOffset)) + halfTileOffset;
		}
		else
		{
			return nextTileCenter;
		}
	}

	/// <summary>
	/// Gizmo debug view: the step target, a cross at the segment, a tick along its direction, its
	/// turn point, and a line to any pending corner.
	/// </summary>
	private void DrawSegmentInfo(SnakeSegment segment)
	{
		Vector3 offset = Vector3.up * SEGMENT_HEIGHT;

		DebugExtension.DrawPoint(mSyncEndPosition + Vector3.up * SEGMENT_HEIGHT, Color.blue, 1f);

		Gizmos.color = Color.blue;
		Vector3 pos = segment.Position + offset;
		Gizmos.DrawLine(pos - segment.ModelTransform.right * SegmentSize * 0.3f / 2f, pos + segment.ModelTransform.right * SegmentSize * 0.3f / 2f);
		Gizmos.DrawLine(pos - segment.ModelTransform.forward * SegmentSize * 0.3f / 2f, pos + segment.ModelTransform.forward * SegmentSize * 0.3f / 2f);

		Gizmos.color = Color.white;
		pos = segment.Position + segment.Direction * SegmentSize * 0.5f * 0.5f + offset;
		Vector3 vertical = new Vector3(segment.Direction.z, 0, segment.Direction.x);
		Gizmos.DrawLine(pos - vertical * SegmentSize * 0.2f * 0.5f, pos + vertical * SegmentSize * 0.2f * 0.5f);
		Gizmos.DrawLine(segment.Position + offset, pos);

		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(segment.TurnedAt, SegmentSize * 0.15f);

		if (segment.Corner != null)
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(segment.Position + offset, segment.Corner.TurnAt + offset);
			Gizmos.DrawWireCube(segment.Corner.TurnAt + offset, Vector3.one * SegmentSize * 0.25f);
		}
	}

	private void LogSegment(SnakeSegment segment)
	{
		if (segment.Corner != null)
		{
		}
		if (segment.Next != null)
		{
		}
	}

	/// <summary>
	/// Cycles through the eat sounds. With three clips the index goes 0, 1, 2, 0.
	/// </summary>
	public void AnimateEatFood()
	{
		mSnakeHead.Controller.OnEatFood();
		mAudioSource.PlayOneShot(EatFoodSounds[mEatFoodSoundIndex], mAudioSource.volume);
		mEatFoodSoundIndex = (mEatFoodSoundIndex + 1) % EatFoodSounds.Length;
	}

	/// <summary>
	/// Any pending growth is linked first. The new body segment starts on the node before the tail,
	/// with its direction and turn point. It points at both neighbours, but they do not link back
	/// until it has slid out in UpdateChangingSegment. A pending corner there is copied.
	/// </summary>
	public void DoGrowSnake()
	{
		if (mChangingSegment != null)
		{
			ConnectChangingSegment();
		}

		SnakeSegment tailEnd = snakeTail;
		SnakeSegment prevTailEnd = tailEnd.Prev;

		mChangingSegment = CreateSegment(
			null,
			prevTailEnd.Position,
			SnakeSkin[1],
			prevTailEnd.Direction,
			mSnakeHead.ModelTransform.parent);

		mChangingSegment.TurnedAt = prevTailEnd.TurnedAt;
		mChangingSegment.Next = tailEnd;
		mChangingSegment.Prev = prevTailEnd;

		SnakeSegment prevPrev = mChangingSegment.Prev != null ? mChangingSegment.Prev.Prev : null;
		mChangingSegment.Controller.UpdateSegmentModel(mChangingSegment, mSnakeHead, prevPrev, tailEnd);
		if (mChangingSegment.Prev.Corner != null)
		{
			mChangingSegment.Corner = mChangingSegment.Prev.Corner.Copy();
		}

		// mGameStartTime is NaN except for the local player, so the comparison is false for remote
		// snakes and the tutorial only appears for the local one.
		if (mSnakeLength > SNAKE_STARTING_LENGTH && Time.time - mGameStartTime > 20f)
		{
			TurboButtonTutorial.ShowIfNotCompleted();
		}

		mSnakeLength++;
		mSizeChangeType = 1;
		SnakeEvent.OnSnakeSizeChanged(this);
		UpdateScoringMultiplier();
	}

	/// <summary>
	/// Marks the node before the tail. UpdateChangingSegment then pulls the tail onto it and
	/// removes it.
	/// </summary>
	private void DoShrinkSnake()
	{
		mChangingSegment = snakeTail.Prev;
		mSizeChangeType = -1;
		mSnakeLength--;
		UpdateScoringMultiplier();
	}

	/// <summary>
	/// Returns zero for an unknown object. A pending segment is not searched.
	/// </summary>
	private Vector3 GetSegmentDirection(GameObject go)
	{
		for (SnakeSegment segment = mSnakeHead; segment != null; segment = segment.Next)
		{
			if (segment.Model == go || segment.Controller.OwnsGameObject(go))
			{
				return segment.Direction;
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// True means the contact counts as a hit. Unknown colliders, and repeats within min(ping, 0.3
	/// s) of the last hit, count at once. Other contacts are rechecked with lag-adjusted boxes.
	/// Borders count only when heading into them. Self contacts skip the first body segment.
	/// Another body counts. Opposite heads count. Other head contacts need tile alignment.
	/// </summary>
	public bool CheckCollider(Collider collider)
	{
		if (!collider.gameObject.activeInHierarchy || collider.transform.parent == null)
		{
			return false;
		}

		if (mGameOver)
		{
			return false;
		}

		float lastHit;
		if (!mColliderHits.TryGetValue(collider, out lastHit))
		{
			return true;
		}

		if (Time.time - lastHit < Mathf.Min((float)mPing, 0.3f))
		{
			return true;
		}

		if (!CheckCollisionWithLag((BoxCollider)collider))
		{
			return false;
		}

		SnakePlayer killer = null;

		if (collider.tag == MapBorderTag)
		{
			BoxCollider boxCollider = collider as BoxCollider;
			Vector3 centerOffset = new Vector3();
			// Sets the direction from the border toward the map. For example, a centre at x < 0
			// gives (1,0,0). A heading of (-1,0,0) then gives a dot of -1, which counts.
			if (boxCollider.center.x != 0)
			{
				centerOffset.Set(boxCollider.center.x < 0 ? 1 : -1, 0, 0);
			}
			else if (boxCollider.center.z != 0)
			{
				centerOffset.Set(0, 0, boxCollider.center.z < 0 ? 1 : -1);
			}

			float dot = Vector3.Dot(mSnakeHead.Direction, centerOffset);
			if (dot <= -0.9f)
			{
				killer = this;
			}
		}
		else
		{
			SnakePlayer otherPlayer = collider.transform.parent.gameObject.GetComponent<SnakePlayer>();

			if (otherPlayer.gameOver)
			{
				return false;
			}

			if (collider.gameObject != otherPlayer.snakeHead.Model)
			{
				// hit body
				SnakeSegment hitSegment = otherPlayer.GetSegmentOfGameObject(collider.gameObject);

				if (otherPlayer == this)
				{
					if (hitSegment == mSnakeHead.Next)
					{
						return false;
					}

					Vector3 dir = hitSegment.Direction;
					// Only a body segment lying across the line of travel can be run into. A
					// parallel one is alongside the head.
					bool bumpInto = (mMoveDirection.x != 0 && dir.z != 0) || (mMoveDirection.z != 0 && dir.x != 0);
					if (bumpInto)
					{
						// Hit my tail, hiding
						Vector3 delta = mSnakeHead.Model.transform.localPosition - collider.gameObject.transform.localPosition;
						// A dot of zero or less means the hit segment is not behind the head.
						if (Vector3.Dot(delta, mMoveDirection) <= 0)
						{
							killer = this;
						}
					}
				}
				else
				{
					killer = this;
				}
			}
			else
			{
				// hit head
				// head on collision, ignore collision result
				if (Vector3.Dot(mSnakeHead.Direction, otherPlayer.snakeHead.Direction) < -0.8f)
				{
					return true;
				}

				// Checked from both sides, so either head being one tile behind the other counts.
				if (!CheckCollisionWithOtherSnakeHead(otherPlayer))
				{
					return otherPlayer.CheckCollisionWithOtherSnakeHead(this);
				}
			}
		}

		if (killer != null)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Overlap test in the xz plane between the other collider and this head's collider. A snake
	/// segment's size is rotated and scaled into world space. When a player's ping is above 0, its
	/// position is snapped to the tile centre across its travel, so lateral drift from smoothing is
	/// ignored.
	/// </summary>
	private bool CheckCollisionWithLag(BoxCollider otherCollider)
	{
		sHelperVec1 = otherCollider.transform.position + otherCollider.center;

		// 碰撞方違 Size
		Vector3 otherColliderSize = otherCollider.size;
		if (otherCollider.tag != MapBorderTag)
		{
			SnakePlayer otherPlayer = otherCollider.GetComponentInParent<SnakePlayer>();
			SnakeSegment collidedSegment = otherPlayer.GetSegmentOfGameObject(otherCollider.gameObject);

			otherColliderSize = Vector3.Scale(collidedSegment.ModelTransform.lossyScale, collidedSegment.ModelTransform.rotation * otherCollider.size);
			otherColliderSize.x = Mathf.Abs(otherColliderSize.x);
			otherColliderSize.z = Mathf.Abs(otherColliderSize.z);

			if (otherPlayer.mPing > 0)
			{
				sHelperVec1 = collidedSegment.Position;
				if (collidedSegment.Direction.x != 0)
				{
					sHelperVec1.z = SnakeUtil.WorldZToTileCenterZ(collidedSegment.Position.z);
				}
				else
				{
					sHelperVec1.x = SnakeUtil.WorldXToTileCenterX(collidedSegment.Position.x);
				}
			}
		}

		sHelperVec2 = mSnakeHead.Position;

		if (mPing > 0)
		{
			if (mSnakeHead.Direction.x != 0)
			{
				sHelperVec2.z = SnakeUtil.WorldZToTileCenterZ(mSnakeHead.Position.z);
			}
			else
			{
				sHelperVec2.x = SnakeUtil.WorldXToTileCenterX(mSnakeHead.Position.x);
			}
		}

		return CheckBoxBoxOverlap2D(sHelperVec1, otherColliderSize, sHelperVec2, mHeadCollider.size);
	}

	/// <summary>
	/// Axis-aligned overlap in xz with inclusive edges. For example, centres 1 apart with sizes of
	/// 1 touch and return true.
	/// </summary>
	private bool CheckBoxBoxOverlap2D(Vector3 center1, Vector3 size1, Vector3 center2, Vector3 size2)
	{
		float halfWidth1 = size1.x * 0.5f;
		float halfDepth1 = size1.z * 0.5f;
		float halfWidth2 = size2.x * 0.5f;
		float halfDepth2 = size2.z * 0.5f;
		return
			center1.x - halfWidth1 <= center2.x + halfWidth2 &&
			center1.x + halfWidth1 >= center2.x - halfWidth2 &&
			center1.z - halfDepth1 <= center2.z + halfDepth2 &&
			center1.z + halfDepth1 >= center2.z - halfDepth2;
	}

	/// <summary>
	/// True when the other head is in the tile one segment ahead of this head, along this head's
	/// axis of travel. For example, a tile centre of 3.5 moving +x needs 4.5. Only that axis is
	/// compared.
	/// </summary>
	private bool CheckCollisionWithOtherSnakeHead(SnakePlayer other)
	{
		if (mSnakeHead.Direction.x != 0)
		{
			float topWCX = SnakeUtil.WorldCoordinateToTileCenter(mSnakeHead.Position.x) + mSnakeHead.Direction.x * SegmentSize;
			bool aligned = Mathf.Approximately(SnakeUtil.WorldCoordinateToTileCenter(other.snakeHead.Position.x), topWCX);
			if (!aligned)
			{
				return false;
			}
		}
		else
		{
			float topWCZ = SnakeUtil.WorldCoordinateToTileCenter(mSnakeHead.Position.z) + mSnakeHead.Direction.z * SegmentSize;
			bool aligned = Mathf.Approximately(SnakeUtil.WorldCoordinateToTileCenter(other.snakeHead.Position.z), topWCZ);
			if (!aligned)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Runs once, guarded by mGameOver. It hides the label, ends turbo, and picks the water-fall
	/// animation only for a WaterPool death with it enabled on the map. The local player's
	/// animations start after a delay. Segments are notified, colliders disabled and, for the local
	/// player, the stats panel is filled and coins are reported.
	/// </summary>
	private void Die()
	{
		if (mGameOver)
		{
			return;
		}

		mGameOver = true;
		mNameText.gameObject.SetActive(false);
		UpdateTurboEffect();

		if (mDeathCause != SnakeDeathCause.WaterPool || !MapManager.instance.FallIntoWaterAnimation)
		{
			mAudioSource.PlayOneShot(CollisionSound, mAudioSource.volume);
			SnakeEvent.OnPlayerAboutToDie(this);
			StartCoroutine(DeathAnimation(mSnakeHead, mClientPlayer.IsLocal ? 1.5f : 0f));
		}
		else
		{
			StartCoroutine(PlayFallIntoWaterAnimation(mClientPlayer.IsLocal ? 1.3f : 0f));
		}

		for (SnakeSegment segment = mSnakeHead; segment != null; segment = segment.Next)
		{
			segment.Controller.OnDie(segment);
		}
		if (mChangingSegment != null)
		{
			mChangingSegment.Controller.OnDie(mChangingSegment);
		}

		Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
		foreach (var c in colliders)
		{
			c.enabled = false;
		}

		if (isLocal)
		{
			GameGUI.ShowLagIcon(false, default(Color));
			GameStatsUI statsUI = GameGUI.instance.StatsPanel;
			statsUI.Initialize();
			statsUI.SetRank(mRoomRanking + 1);
			statsUI.SetLength(mSnakeLength);
			statsUI.SetPlayDuration(Time.realtimeSinceStartup - mGameStartTime);
			statsUI.SetTotalCoins(mCoinPickups);
			statsUI.SetTotalFood(mFoodEaten);
			statsUI.SetTurboDuration(mTurboDuration);
			statsUI.SetKillList(mKillList);

			if (mCoinPickups > 0)
			{
				SnakeEvent.OnCoinTransaction(CoinTransactionType.PLAY, mCoinPickups, string.Empty);
			}
		}

		OnPlayerGameOver(this);
	}

	/// <summary>
	/// Every other segment is 0.05 shorter in y for a ripple. The pending segment gets the plain
	/// scale.
	/// </summary>
	private void SetSnakeScale(SnakeSegment startSegment, Vector3 scale)
	{
		int j = 0;
		Vector3 s = scale;
		for (SnakeSegment segment = startSegment; segment != null; segment = segment.Next)
		{
			s.Set(scale.x, scale.y + (j % 2 == 0 ? 0 : -0.05f), scale.z);
			segment.Controller.Scale = s;
			j++;
		}

		if (mChangingSegment != null)
		{
			mChangingSegment.Controller.Scale = scale;
		}
	}

	/// <summary>
	/// Explodes each segment, then runs three phases. For 0.1 s the scale grows from 1 to
	/// (1.5,2,1.5), then it holds for 0.5 s. For the final 0.2 s, y drops from 2 to 0.2 and
	/// DieSound plays at the end.
	/// </summary>
	private IEnumerator DeathAnimation(SnakeSegment startSegment, float delay = 0)
	{
		if (delay != 0)
		{
			yield return new WaitForSeconds(delay);
		}

		sHelperVec1.Set(0, SEGMENT_HEIGHT, 0);
		SnakeSegment segment = startSegment;
		while (segment != null)
		{
			segment.ModelTransform.DOKill(true);
			VisualEffects.CreateVoxelExplosionAt(segment.Position + sHelperVec1, GameManager.GetPlayerColor(mPlayerColorIndex));
			segment = segment.Next;
		}

		float time = 0;
		int step = 0;
		float t = 0;

		while (step < 3)
		{
			time += Time.deltaTime;

			if (step == 0)
			{
				t = time / 0.1f;
				sHelperVec1.Set(1 + t * 0.5f, 1 + t * 1f, 1 + t * 0.5f);
			}
			else if (step == 1)
			{
				t = time / 0.5f;
			}
			else if (step == 2)
			{
				t = time / 0.2f;
				sHelperVec1.Set(1.5f, 2 - t * 1.8f, 1.5f);
			}

			if (step != 1)
			{
				SetSnakeScale(startSegment, sHelperVec1);
			}
			UpdateSegmentModels();
			if (mChangingSegment != null)
			{
				mChangingSegment.Controller.UpdateSegmentModel(mChangingSegment, mSnakeHead, mChangingSegment.Prev, mChangingSegment.Next);
			}

			if (t >= 1)
			{
				if (step == 2)
				{
					mAudioSource.PlayOneShot(DieSound, mAudioSource.volume);
				}
				step++;
				time = 0;
				// t is set to 1 so the held scale is exactly that phase's end value until the next
				// frame.
				t = 1;
			}
			yield return null;
		}
	}

	/// <summary>
	/// The leading segment slides forward at 4 units per second toward mSyncEndPosition, and the
	/// body follows. Each time the leader passes that point it starts a sinking tween and the next
	/// one leads. After three have sunk, DeathAnimation runs on the rest. pauseMove halts sliding
	/// during the head's squash.
	/// </summary>
	private IEnumerator PlayFallIntoWaterAnimation(float delay)
	{
		SnakeSegment startSegment = mSnakeHead;
		Vector3 velocity = mMoveDirection * 4;
		Vector3 destination = mSyncEndPosition;
		bool pauseMove = false;

		// Starting at 1 with a pending segment makes startSquashSegment the third node instead of
		// the fourth.
		int segmentCount = mChangingSegment != null ? 1 : 0;
		SnakeSegment segment = startSegment;
		while (segment != null && segmentCount < 3)
		{
			segmentCount++;
			segment = segment.Next;
		}
		SnakeSegment startSquashSegment = segment;

		float cameraOriginalSize = GameManager.mainCamera.orthographicSize;
		segmentCount = 0;
		while (startSegment != null)
		{
			while (pauseMove)
			{
				yield return null;
			}

			startSegment.Position += velocity * Time.deltaTime;
			segment = startSegment;
			while (segment != null)
			{
				if (segment.Next == null && mChangingSegment != null)
				{
					break;
				}
				if (segment.Prev != null)
				{
					UpdateSegmentPosition(segment, segment.Prev, SegmentSize);
				}
				segment = segment.Next;
			}
			if (mChangingSegment != null)
			{
				UpdateChangingSegment();
			}

			segment = startSegment;
			while (segment != null)
			{
				if (segment.Next == null && mChangingSegment != null && mSizeChangeType > 0)
				{
					break;
				}
				segment.Controller.UpdateSegmentModel(segment, segment, segment == startSegment ? null : segment.Prev, segment.Next);
				segment = segment.Next;
			}

			if (Vector3.Dot(startSegment.Position - destination, mMoveDirection) >= 0)
			{
				segmentCount++;
				System.Action<SnakeSegment> CreateSegmentFallTween = delegate (SnakeSegment tweenSegment)
				{
					Sequence seq = DOTween.Sequence().SetId(this);
					if (tweenSegment == mSnakeHead)
					{
						pauseMove = true;
						VisualEffects.CreateExclamationMark(tweenSegment.Position + new Vector3(mMoveDirection.x > 0 ? 1 : -1, 1.5f, 0));
						// The head squashes, stretches, waits for the delay plus 0.2 s, then
						// resets. Movement resumes as the reset begins.
						seq.Append(DOTween.To(() => tweenSegment.Controller.Scale, s => tweenSegment.Controller.Scale = s, new Vector3(1.5f, 0.5f, 1f), 0.15f).SetEase(Ease.OutQuad))
							.Append(DOTween.To(() => tweenSegment.Controller.Scale, s => tweenSegment.Controller.Scale = s, new Vector3(1.3f, 2f, 1f), 0.2f).SetEase(Ease.OutQuad).OnComplete(() => SnakeEvent.OnPlayerAboutToDie(this)))
							.AppendInterval(delay + 0.2f)
							.Append(DOTween.To(() => tweenSegment.Controller.Scale, s => tweenSegment.Controller.Scale = s, Vector3.one, 0.1f).OnStart(() => pauseMove = false));
						if (isLocal)
						{
							GameManager.mainCamera.DOOrthoSize(cameraOriginalSize * 0.5f, 0.25f).SetEase(Ease.OutQuad);
							seq.OnComplete(() => GameManager.mainCamera.DOOrthoSize(cameraOriginalSize, 0.3f).SetEase(Ease.OutQuad));
						}
					}
					// Each segment sinks 2.5 units over 1 second. The splash plays 0.5 seconds
					// before its sequence ends.
					seq.Join(DOTween.To(() => tweenSegment.Position, p => tweenSegment.Position = p, tweenSegment.Position - new Vector3(0, 2.5f, 0), 1f).SetEase(Ease.InOutQuad))
					.InsertCallback(seq.Duration(false) - 0.5f,
					delegate
					{
						mAudioSource.PlayOneShot(WaterSplashSounds[UnityEngine.Random.Range(0, WaterSplashSounds.Length)], mAudioSource.volume);
						Vector3 p = new Vector3(tweenSegment.Position.x, -1, tweenSegment.Position.z);
						VisualEffects.CreateVoxelExplosionAt(p, Color.white);
						VisualEffects.CreateVoxelExplosionAt(p, VisualEffects.instance.waterColor);
						VisualEffects.CreateWaterRipple(new Vector3(p.x, -0.9f, p.z), 2);
					})
					.OnUpdate(delegate
					{
						tweenSegment.Controller.UpdateSegmentModel(tweenSegment, tweenSegment, null, tweenSegment.Next);
					});
					// The third sinking segment also triggers the explosion of the remaining chain
					// 1 second before its sequence ends.
					if (segmentCount >= 3 && startSquashSegment != null)
					{
						seq.InsertCallback(
							seq.Duration(false) - 1f,
							delegate
							{
								StartCoroutine(DeathAnimation(startSquashSegment));
							});
					}
				};
				CreateSegmentFallTween(startSegment);
				startSegment = startSegment.Next;
				if (segmentCount >= 3)
				{
					break;
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// The label is created once and reused. It is parented under the GUI as the first child, which
	/// draws it behind the GUI's other children. The player object is renamed to match.
	/// </summary>
	private void CreateNameText(string name, Vector3 position)
	{
		if (mNameText == null)
		{
			GameObject nameObject = GameObject.Instantiate<GameObject>(NameTextPrefab);
			mNameText = nameObject.GetComponent<TextMeshProUGUI>();
			mNameTransform = nameObject.GetComponent<RectTransform>();
		}
		else
		{
			mNameText.gameObject.SetActive(true);
		}

		mNameTransform.SetParent(GameGUI.instance.gameObject.transform, false);
		mNameTransform.SetSiblingIndex(0);
		mNameText.text = name;
		gameObject.name = "Player - " + name;
		UpdateNamePositionImmediate(position);
	}

	private void UpdateNamePositionImmediate(Vector3 position)
	{
		mNameTransform.position = position;
	}

	/// <summary>
	/// Returns the chain length if the segment is not found.
	/// </summary>
	private int GetSegmentIndex(SnakeSegment segment)
	{
		SnakeSegment current = mSnakeHead;
		int index = 0;
		while (current != null)
		{
			if (current == segment)
			{
				break;
			}
			current = current.Next;
			index++;
		}
		return index;
	}

	/// <summary>
	/// Returns null for an index past the tail.
	/// </summary>
	private SnakeSegment GetSegmentByIndex(int index)
	{
		int i = 0;
		for (SnakeSegment segment = mSnakeHead; segment != null; segment = segment.Next)
		{
			if (i == index)
			{
				return segment;
			}
			i++;
		}
		return null;
	}

	/// <summary>
	/// Also matches the pending segment, which the chain walk does not reach while it grows in.
	/// </summary>
	private SnakeSegment GetSegmentOfGameObject(GameObject go)
	{
		for (SnakeSegment segment = mSnakeHead; segment != null; segment = segment.Next)
		{
			if (segment.Model == go || segment.Controller.OwnsGameObject(go))
			{
				return segment;
			}
		}

		if (mChangingSegment != null)
		{
			if (mChangingSegment.Model == go || mChangingSegment.Controller.OwnsGameObject(go))
			{
				return mChangingSegment;
			}
		}
		return null;
	}

	/// <summary>
	/// Tries random cells away from the edge until CheckSpawnSpot finds one free, yielding a frame
	/// every 3 failed tries. With a margin of 5 and int Random.Range excluding the max, col and row
	/// fall in 5..24. The facing is a random multiple of 90 degrees.
	/// </summary>
	public static IEnumerator FindSpawnSpot(FindSpawnSpotResult onResult, object userData)
	{
		bool found = false;
		int tries = 0;
		while (!found)
		{
			int hsize = SPAWN_SPACE_HSIZE + 1;
			int col = Random.Range(hsize, WORLD_GRID_SIZE - hsize);
			int row = Random.Range(hsize, WORLD_GRID_SIZE - hsize);
			found = !CheckSpawnSpot(col, row);

			if (found)
			{
				int rotation = Random.Range(0, (int)SnakeDirection.Count);
				Quaternion q = Quaternion.Euler(0, rotation * 90, 0);
				Vector3 direction = q * Vector3.forward;
				Vector3 position = new Vector3(
					col + TILE_HSIZE - WORLD_OFFSET,
					0,
					row + TILE_HSIZE - WORLD_OFFSET);

				onResult(position, direction, userData);

				break;
			}

			tries++;
			if (tries >= 3)
			{
				tries = 0;
				yield return null;
			}
		}
		yield return null;
	}

	/// <summary>
	/// True when the area is occupied. The box half-extent is 1.5 + 4 = 5.5 tiles on x and z and 2
	/// on y, around the cell centre. It tests snake head and body layers, triggers included.
	/// </summary>
	public static bool CheckSpawnSpot(int col, int row)
	{
		float snakeHalfSize = SegmentSize * 1.5f;

		sHelperVec1.Set(
			col + TILE_HSIZE - WORLD_OFFSET,
			0,
			row + TILE_HSIZE - WORLD_OFFSET);

		sHelperVec2.Set(snakeHalfSize + SPAWN_SPACE_HSIZE, SEGMENT_HEIGHT * 4, snakeHalfSize + SPAWN_SPACE_HSIZE);
		return Physics.CheckBox(sHelperVec1, sHelperVec2, Quaternion.identity, SpawnSpot_LayerMask, QueryTriggerInteraction.Collide);
	}

	private void OnDestroy()
	{
		DestroyNameText();
		mColliderHits.Clear();
	}

	private void DestroyNameText()
	{
		if (mNameText != null)
		{
			GameObject.Destroy(mNameText.gameObject);
			mNameText = null;
			mNameTransform = null;
		}
	}

	/// <summary>
	/// The label lives under the GUI, not under this object, so it is shown and hidden here by
	/// hand.
	/// </summary>
	private void OnDisable()
	{
		if (mNameText != null)
		{
			mNameText.gameObject.SetActive(false);
		}
	}

	private void OnEnable()
	{
		if (mNameText != null)
		{
			mNameText.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Removes one segment at once. A pending segment goes first and counts as one. Otherwise the
	/// node before the tail is unlinked, so the tail stays last.
	/// </summary>
	private void Downsize()
	{
		if (mChangingSegment != null)
		{
			mChangingSegment.Destroy();
			mChangingSegment = null;
			mSizeChangeType = 0;
			mSnakeLength--;
		}
		else
		{
			SnakeSegment segment = mSnakeHead;
			SnakeSegment tailEnd = null;
			while (segment != null)
			{
				if (segment.Next == null)
				{
					tailEnd = segment.Prev;
					break;
				}
				segment = segment.Next;
			}
			if (tailEnd != null)
			{
				if (tailEnd.Prev != null)
				{
					tailEnd.Prev.Next = tailEnd.Next;
				}
				if (tailEnd.Next != null)
				{
					tailEnd.Next.Prev = tailEnd.Prev;
				}
				tailEnd.Destroy();
				mSnakeLength--;
			}
		}
		UpdateScoringMultiplier();
	}

	private void OnDisconnected()
	{
		if (mClientPlayer == null)
		{
			return;
		}

		// A local player that has already lost stays, so its stats panel remains.
		if (isLocal && mGameOver)
		{
			return;
		}

		if (mClientPlayer != null)
		{
			PlayerManager.DestroyPlayer(this);
		}
	}

	private SnakeDeathCause mDeathCause = SnakeDeathCause.None;
	private string mKillerID = string.Empty;

	/// <summary>
	/// Records the cause and killer id and sets mDying, so the next step runs Die. For the local
	/// player, gold is corrected to the server amount: picking up 7 when the server says 5 alters
	/// gold by -2. The killer's closest segment and up to 5 on each side pulse, 0.075 s apart.
	/// </summary>
	private void OnDie(SnakeDeathCause cause, ClientPlayer killer, string killerFunplusID, int gold)
	{
		mDeathCause = cause;
		mKillerID = killerFunplusID;

		if (isLocal)
		{
			GameManager.AlterGold(-mCoinPickups + gold, false, false);
			mCoinPickups = gold;
		}

		mDying = true;
		if (killer != null)
		{
			SnakePlayer killerPlayer = PlayerManager.GetPlayerByActorID(killer.ID);
			if (killerPlayer != null && !killerPlayer.mGameOver)
			{
				SnakeSegment closestSegment = killerPlayer.FindClosestSegment(mSnakeHead.Position);
				killerPlayer.mEffectMgr.Begin(SnakeEffectEvent.Kill, closestSegment, killerPlayer.mSnakeHead);
				killerPlayer.mEffectMgr.ApplyEffectToKillVictim(closestSegment, this);
				OnKillScaleTween(closestSegment, 0, 0.25f);
				SnakeSegment front = closestSegment.Next;
				float m = 1f;
				while (front != null && m <= 5f)
				{
					OnKillScaleTween(front, m * 0.075f, 0.25f);
					front = front.Next;
					m += 1f;
				}
				SnakeSegment rear = closestSegment.Prev;
				m = 1f;
				while (rear != null && m <= 5f)
				{
					OnKillScaleTween(rear, m * 0.075f, 0.25f);
					rear = rear.Prev;
					m += 1f;
				}

				if (killerPlayer.isLocal)
				{
					if (cause != SnakeDeathCause.HitMapBounds)
					{
						GameGUI.ShowKillText(mClientPlayer.NickName, GameManager.GetPlayerColor(mPlayerColorIndex));
						killerPlayer.AddKilledPlayer(this);
					}
				}
				else if (isLocal)
				{
					GameGUI.ShowKilledByText(killerPlayer.mClientPlayer.NickName, GameManager.GetPlayerColor(killerPlayer.mPlayerColorIndex));
				}
			}
		}

		// Clearing the shadow list turns off shadow collision and head checks for this snake.
		ShadowPositionList.Clear();
	}

	/// <summary>
	/// The new length becomes the target, and UpdateSnakeGrowth animates toward it.
	/// </summary>
	private void OnKill(ClientPlayer killVictim, int newScore, int newLength)
	{
		score = newScore;
		mTargetSnakeLength = newLength;
	}

	/// <summary>
	/// Completes any tween on the segment, then pulses x to 2 and back twice (4 yoyo loops).
	/// </summary>
	private static void OnKillScaleTween(SnakeSegment segment, float delay, float duration)
	{
		sHelperVec1.Set(2, 1, 1);
		DOTween.Kill(segment, true);
		DOTween.To(() => segment.Controller.Scale, x => segment.Controller.Scale = x, sHelperVec1, duration).SetLoops(4, LoopType.Yoyo).SetDelay(delay).SetEase(Ease.InOutQuad).SetId(segment);
	}

	/// <summary>
	/// The change popup uses the difference from the old score, so it runs before the score is
	/// updated.
	/// </summary>
	private void OnClientScoreChange(ClientPlayer player, int score)
	{
		if (isLocal)
		{
			int diff = score - mScore;
			if (diff != 0)
			{
				GameGUI.ShowScoreChangeText(diff);
			}
		}

		this.score = score;
		if (OnScoreChanged != null)
		{
			OnScoreChanged(this);
		}
	}

	#region Events
	/// <summary>
	/// Reached from both server events and local HitTest. If the food no longer exists, nothing
	/// happens.
	/// </summary>
	private void OnSnakeEatsFood(ClientPlayer player, int foodID)
	{
		Food food = Food.GetByID(foodID);
		if (food != null)
		{
			AnimateEatFood();
			VisualEffects.CreateVoxelExplosionAt(food.transform.localPosition, food.color);
			Food.DestroyFood(foodID);
			if (isLocal)
			{
				mFoodEaten++;
			}
		}
	}

	/// <summary>
	/// Predicted local pickup. Remote snakes play a quieter sound only when the pickup succeeds.
	/// </summary>
	private void SnakePickupGold(ClientPlayer player, int goldID)
	{
		if (Gold.Pickup(goldID))
		{
			// Gold.Pickup will destroy the coin, so we have to play sound here.
			if (!isLocal)
			{
				GameManager.PlayGotGoldSound(0.2f);
			}
		}
	}

	/// <summary>
	/// Server-confirmed pickup. Only the local player's gold and count change.
	/// </summary>
	private void OnSnakePickupGold(ClientPlayer player, int goldID)
	{
		if (isLocal)
		{
			GameManager.AlterGold(1, true, true);
			mCoinPickups++;
		}
	}
	#endregion

	/// <summary>
	/// Takes Next before destroying each node, then resets length, target and multiplier state.
	/// </summary>
	private void DestroySnakeSegments()
	{
		SnakeSegment curSegment = mSnakeHead;
		while (curSegment != null)
		{
			SnakeSegment segmentToDestroy = curSegment;
			curSegment = curSegment.Next;
			segmentToDestroy.Destroy();
		}
		mSnakeHead = null;

		if (mChangingSegment != null)
		{
			mChangingSegment.Destroy();
			mChangingSegment = null;
		}
		mSizeChangeType = 0;

		mSnakeLength = 0;
		mInternalLength = 0;
		mScoreMultiplier = 1;

		mHeadCollider = null;
		mTargetSnakeLength = -1;
	}

	#region Sync Methods

	/// <summary>
	/// Time.time of the last received update, or -1 before any.
	/// </summary>
	private float mLastSyncing = -1;

	/// <summary>
	/// True when the local player's target lies within SyncAreaHalfSize of this snake's padded
	/// bounding box.
	/// </summary>
	private bool InsideSyncArea()
	{
		ComputeBoundingBox(ref sHelperVec2_1, ref sHelperVec2_2);

		Vector3 localPos = PlayerManager.localPlayer.mSyncEndPosition;
		if ((localPos.x < sHelperVec2_1.x - NetworkManager.SyncAreaHalfSize || localPos.x > sHelperVec2_2.x + NetworkManager.SyncAreaHalfSize) ||
			(localPos.z < sHelperVec2_1.y - NetworkManager.SyncAreaHalfSize || localPos.z > sHelperVec2_2.y + NetworkManager.SyncAreaHalfSize))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Min and max of segment centres in xz (y holds z), padded by half a segment. An empty chain
	/// leaves the extreme values, only shifted by the padding.
	/// </summary>
	private void ComputeBoundingBox(ref Vector2 min, ref Vector2 max)
	{
		SnakeSegment segment = mSnakeHead;

		min.Set(float.MaxValue, float.MaxValue);
		max.Set(float.MinValue, float.MinValue);

		while (segment != null)
		{
			if (segment.Position.x < min.x)
			{
				min.x = segment.Position.x;
			}
			if (segment.Position.x > max.x)
			{
				max.x = segment.Position.x;
			}
			if (segment.Position.z < min.y)
			{
				min.y = segment.Position.z;
			}
			if (segment.Position.z > max.y)
			{
				max.y = segment.Position.z;
			}
			segment = segment.Next;
		}
		min.x -= SegmentSize * 0.5f;
		min.y -= SegmentSize * 0.5f;
		max.x += SegmentSize * 0.5f;
		max.y += SegmentSize * 0.5f;
	}

	private void OnDrawGizmos()
	{
		if (isLocal)
		{
			Gizmos.color = Color.white;
			Gizmos.DrawWireCube(snakeHead.Position,
				new Vector3(NetworkManager.SyncAreaSize, SegmentSize, NetworkManager.SyncAreaSize));
		}
	}

	/// <summary>
	/// Computed from the server length. The local HUD reacts only when the value changes: a popup
	/// when it rises, a down animation when it falls.
	/// </summary>
	private void UpdateScoringMultiplier()
	{
		int previousMultiplier = mScoreMultiplier;
		mScoreMultiplier = NetworkManager.Client.GetScoringMultiplier(mInternalLength);
		if (isLocal && previousMultiplier != mScoreMultiplier)
		{
			GameGUI.instance.ScoreMultiplier.text = "x" + mScoreMultiplier.ToString();
			DOTween.Kill(GameGUI.instance.ScoreMultiplier.rectTransform, true);
			GameGUI.instance.ScoreMultiplier.rectTransform.DOPunchScale(Vector3.one, 0.5f, 3, 0);
			if (mScoreMultiplier > previousMultiplier)
			{
				GameGUI.ShowScoreMultiplierPopup(mScoreMultiplier);
			}
			else
			{
				GameGUI.ShowScoreMultiplierDownAnimation();
			}

			ScoreMultiplierTutorial.ShowIfNotCompleted();
		}
	}

	/// <summary>
	/// Adds the gap since the last update. Once the total reaches 1 second it stores the average
	/// and carries the excess. For example, four gaps of 0.3 give 0.3 and leave 0.2.
	/// </summary>
	public void SyncInterval()
	{
		mSyncIntervalTotal += Time.time - mLastSyncing;
		mSyncIntervalCount++;

		if (mSyncIntervalTotal >= 1f)
		{
			mSyncInterval = mSyncIntervalTotal / mSyncIntervalCount;
			mSyncIntervalCount = 0f;
			mSyncIntervalTotal -= 1f;
		}

		mLastSyncing = Time.time;
	}
	#endregion

	/// <summary>
	/// Compares squared distances. Returns null if there is no head.
	/// </summary>
	private SnakeSegment FindClosestSegment(Vector3 position)
	{
		float min = float.MaxValue, test;
		SnakeSegment closestSegment = null;
		for (SnakeSegment segment = mSnakeHead; segment != null; segment = segment.Next)
		{
			test = Vector3.SqrMagnitude(segment.Position - position);
			if (test < min)
			{
				min = test;
				closestSegment = segment;
			}
		}

		return closestSegment;
	}

	private void OnActivateTurbo()
	{
		mTurbo |= TurboInputFlags.Touch;
	}

	private void OnDeactivateTurbo()
	{
		mTurbo &= ~TurboInputFlags.Touch;
	}

	/// <summary>
	/// Keeps a segment one step behind its Prev. If it is at least 1 behind along Prev's axis, it
	/// goes straight behind Prev. If it is offset on both axes, it is around a corner. For example,
	/// Prev at (5,5.4) heading +z with the segment at (4.5,4.5) gives direction +x and position
	/// (4.9,4.5). If it is aligned but closer than 1, it is unchanged.
	/// </summary>
	private void UpdateSegmentPosition(SnakeSegment segment, SnakeSegment prevSegment, float distanceToPrev)
	{
		Vector3 prevDir;
		bool recalcTurnAt = false;
		var diff = prevSegment.Position - segment.Position;
		var distRemaining = Mathf.Abs(
			(prevSegment.Direction.x != 0) ? (diff.x) : (diff.z));

		var continueStraight = distRemaining >= 1;
		if (continueStraight)
		{
			// Continue in the same direction.
			segment.Position = prevSegment.Position - prevSegment.Direction * distanceToPrev;
			if (segment.Direction != prevSegment.Direction)
			{
				segment.TurnedAt = GetTileCenterBehind(ref segment.Position, ref prevSegment.Direction, prevSegment.Position);
				segment.Direction = prevSegment.Direction;
				recalcTurnAt = true;
			}
		}
		else if (diff.x != 0 && diff.z != 0)
		{
			// Adjust turn at point; 
			prevDir = segment.Direction;
			segment.Direction.Set(Mathf.Abs(prevSegment.Direction.z), 0, Mathf.Abs(prevSegment.Direction.x));
			segment.Direction = Vector3.Scale(segment.Direction, diff);
			segment.Direction.Normalize();
			segment.Position =
				prevSegment.Position - prevSegment.Direction * distRemaining -
				segment.Direction * (distanceToPrev - distRemaining);
			if (prevDir != segment.Direction)
			{
				segment.TurnedAt = GetTileCenterBehind(ref segment.Position, ref segment.Direction, prevSegment.Position);
				recalcTurnAt = true;
			}
		}

		// After a turn, the cross-axis coordinate snaps to the turn point so the segment stays on
		// the tile line.
		if (recalcTurnAt)
		{
			if (segment.Direction.x != 0)
			{
				// Sync turning position.
				segment.Position.z = segment.TurnedAt.z;
			}
			else
			{
				segment.Position.x = segment.TurnedAt.x;
			}
		}
	}

	private void ResetGameStats()
	{
		mFoodEaten = 0;
		mCoinPickups = 0;
		// NaN marks stats as not started. Only the local Initialize sets a real start time.
		mGameStartTime = float.NaN;
		mTurboDuration = 0;
		if (mKillList != null)
		{
			mKillList.Clear();
			mKillList = null;
		}
	}

	/// <summary>
	/// Records the victim's name and length for the local stats panel, creating the list on first
	/// use.
	/// </summary>
	private void AddKilledPlayer(SnakePlayer killed)
	{
		if (mKillList == null)
		{
			mKillList = new List<PlayerStats>();
		}
		mKillList.Add(new PlayerStats
		{
			Name = killed.mNameText.text,
			Length = killed.mSnakeLength
		});
	}

	private void OnPlayerRankUpdate(int rank)
	{
		mRoomRanking = rank;
	}

	private void OnSegmentDestroyed(SnakeSegment segment)
	{
		mEffectMgr.OnSegmentDestroyed(segment);
	}

	private void OnSegmentAdded(SnakeSegment segment)
	{
		mEffectMgr.OnSegmentAdded(segment);
	}

	/// <summary>
	/// Keeps ownerID in step when the client player's id changes.
	/// </summary>
	private void OnSwitchActorID()
	{
		ownerID = mClientPlayer.ID;
	}
}

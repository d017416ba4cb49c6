/*
 * Central tuning object for building: serialized prefabs and materials for construction-spot
 * previews, input move tolerances, spawn throttling, save-slot counts and naming, and achievement
 * reward keys. Most values are read through static properties. These return the instance's field
 * when the singleton exists, and otherwise a built-in default equal to that field's initializer,
 * so callers can query them without the scene object. The sandbox and landing-spot overrides also
 * require Config_Essentials.DebugBuild. Layer masks are computed lazily from layer names and
 * cached in static fields. Execution order -9998 runs its Unity callbacks before those of scripts
 * with a higher order.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
  [DefaultExecutionOrder(-9998)]
  public class Config_Lego : SingletonInitializationBehaviour<Config_Lego>
  {
    /// <summary>
    /// Auto is what Sandbox reports whenever the serialized choice is ignored.
    /// </summary>
    public enum SandboxMode
    {
      Off,
      Auto,
      Force,
    }

    [Header("ConstructionSpot")]
    [SerializeField]
    [ZALVETIA.Essentials.CheatGui.CheatGuiDisplayable(true, true, true)]
    private SandboxMode _sandbox = SandboxMode.Auto;
    [SerializeField]
    [ZALVETIA.Essentials.CheatGui.CheatGuiDisplayable(true, true, true)]
    private bool _deactivateLandingSpotRequirementCheck;

    [Header("Down Projection")]
    [SerializeField]
    private GameObject plateOnPlate;
    [SerializeField]
    private GameObject plateOnStud;
    [SerializeField]
    private GameObject studOnPlate;
    [SerializeField]
    private GameObject studOnStud;
    [SerializeField]
    private Material closestHit;
    [SerializeField]
    private Material laterHit;

    [Header("Down Volume")]
    [SerializeField]
    private GameObject downVolume;

    [Header("BuildVolume Intersection")]
    [SerializeField]
    private GameObject buildVolumeIntersection;

    [Header("InputSettings")]
    [SerializeField]
    private float moveTolerance_PercentScreenWidth = _defaultMoveTolerance_PercentScreenWidth;
    [SerializeField]
    private float moveTolerance_TouchCm = _defaultMoveTolerance_TouchCm;
    [SerializeField]
    private int minMoveTolerance_Pixels = _minMoveTolerance_Pixels;

    [Header("BrickSettings")]
    [SerializeField]
    private int maxSpawnAmountPerFrame = 3;

    [Header("Constructions")]
    [SerializeField]
    private int constructionSpotSaveSlotCnt = 3;
    [SerializeField]
    private string constructionSpotSaveSlotNamePattern = "{0}";

    [Header("Wardrobe")]
    [SerializeField]
    private int wardrobePresetSaveSlotCnt = 3;

    [Header("Achievements")]
    [SerializeField]
    private string sandboxBrickUsed_AchievementReward = "Achivement_SandboxBrickUsed";
    [SerializeField]
    private string clothesChangedOnce_AchievementReward = "Achivement_ClothesChanged";
    [SerializeField]
    private string walkerSimulationFailedOnce_AchievementReward = "Achievement_WalkerSimulationFailed";


    /// <summary>
    /// Outside debug builds, or with no instance, this is always Auto, so the inspector value only
    /// matters in debug builds.
    /// </summary>
    public static SandboxMode Sandbox => DoesSingletonInstanceExist() && Config_Essentials.DebugBuild ? instance._sandbox : SandboxMode.Auto;

    #region IsDeactivateLandingSpotRequirementCheck
    /// <summary>
    /// Same gating as Sandbox: false unless a debug build has an instance.
    /// </summary>
    public static bool DeactivateLandingSpotRequirementCheck => DoesSingletonInstanceExist() && Config_Essentials.DebugBuild ? instance._deactivateLandingSpotRequirementCheck : false;
    #endregion

    #region ProfileSerializer
    /// <summary>
    /// Public static field created once at type initialization and shared by all callers, whether
    /// or not the singleton exists.
    /// </summary>
    public static ProfileSerializer ProfileSerializer = new ProfileSerializer();
    #endregion

    #region MoveTolerance
    /// <summary>
    /// Each fallback constant is also the field's initializer, so behaviour without an instance
    /// matches an unedited inspector.
    /// </summary>
    public static float MoveTolerance_PercentScreenWidth => DoesSingletonInstanceExist() ? instance.moveTolerance_PercentScreenWidth : _defaultMoveTolerance_PercentScreenWidth;
    public static float MoveTolerance_TouchCm => DoesSingletonInstanceExist() ? instance.moveTolerance_TouchCm : _defaultMoveTolerance_TouchCm;
    public static int MinMoveTolerance_Pixels => DoesSingletonInstanceExist() ? instance.minMoveTolerance_Pixels : _minMoveTolerance_Pixels;

    private const float _defaultMoveTolerance_PercentScreenWidth = 0.015f;
    private const float _defaultMoveTolerance_TouchCm = 0.35f;
    private const int _minMoveTolerance_Pixels = 10;
    #endregion

    #region MaxSpawnAmountPerFrame
    /// <summary>
    /// The literal 3 repeats the field initializer; keep them in step.
    /// </summary>
    public static int MaxSpawnAmountPerFrame => DoesSingletonInstanceExist() ? instance.maxSpawnAmountPerFrame : 3;
    #endregion

    #region ConstructionSpotDownProjection
    /// <summary>
    /// Unlike the static accessors, these instance properties have no fallback and need a reference
    /// to the config object.
    /// </summary>
    public GameObject PlateOnPlate => plateOnPlate;
    public GameObject PlateOnStud => plateOnStud;
    public GameObject StudOnPlate => studOnPlate;
    public GameObject StudOnStud => studOnStud;
    public Material ClosestHit => closestHit;
    public Material LaterHit => laterHit;
    #endregion

    #region ConstructionSpotDownVolume
    public GameObject DownVolume => downVolume;
    #endregion

    #region ConstructionSpotBuildVolumeIntersection
    public GameObject BuildVolumeIntersection => buildVolumeIntersection;
    #endregion

    #region Build LayerMasks
    private const string BrickLayerName = "Brick";
    private const string GroundLayerName = "Ground";
    private const string WaterLayerName = "Water";
    private const string BuildObstacleLayerName = "BuildObstacle";

    /// <summary>
    /// Computed on first read and then cached, with -1 meaning not yet computed. If Brick is layer
    /// 8, the mask is 1 &lt;&lt; 8 = 256.
    /// </summary>
    public static int BrickLayerMask => _brickLayerMask != -1 ? _brickLayerMask : _brickLayerMask = 1 << LayerMask.NameToLayer(BrickLayerName);
    /// <summary>
    /// Shift binds tighter than |, so each named layer becomes one bit before they are ORed; layers
    /// 8, 9, 10 and 11 give 256+512+1024+2048 = 3840.
    /// </summary>
    public static int BrickCollisionLayerMask => _brickCollisionLayerMask != -1 ? _brickCollisionLayerMask : _brickCollisionLayerMask = 1 << LayerMask.NameToLayer(BrickLayerName) | 1 << LayerMask.NameToLayer(GroundLayerName) | 1 << LayerMask.NameToLayer(WaterLayerName) | 1 << LayerMask.NameToLayer(BuildObstacleLayerName);

    /// <summary>
    /// Never reset, so the masks reflect the layer setup at first access.
    /// </summary>
    private static int _brickLayerMask = -1;
    private static int _brickCollisionLayerMask = -1;
    #endregion

    #region Construction
    public static int ConstructionSpotSaveSlotCnt => DoesSingletonInstanceExist() ? instance.constructionSpotSaveSlotCnt : 3;
    public static string ConstructionSpotSaveSlotNamePattern => DoesSingletonInstanceExist() ? instance.constructionSpotSaveSlotNamePattern : "{0}";
    /// <summary>
    /// Formats the pattern with the slot number: pattern "{0}" and slot 2 give "2". A pattern
    /// referencing {1} or higher makes string.Format throw FormatException.
    /// </summary>
    public static string GetConstructionSpotSaveSlotName(int slot) => string.Format(ConstructionSpotSaveSlotNamePattern, slot);
    #endregion

    #region Wardrobe
    public static int WardrobePresetSaveSlotCnt => DoesSingletonInstanceExist() ? instance.wardrobePresetSaveSlotCnt : 3;
    #endregion

    #region Achievements
    /// <summary>
    /// No existence check here, so these require the singleton instance to exist when read.
    /// </summary>
    public static string SandboxBrickUsed_AchievementReward => instance.sandboxBrickUsed_AchievementReward;
    public static string ClothesChangedOnce_AchievementReward => instance.clothesChangedOnce_AchievementReward;
    public static string WalkerSimulationFailedOnce_AchievementReward => instance.walkerSimulationFailedOnce_AchievementReward;
    #endregion
  }
}

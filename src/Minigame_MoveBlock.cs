/// <summary>
/// Lets blocks slide one grid cell at a time inside a move area, refusing moves into cells whose
/// state is -1 or 0, and persists their positions. After the instruction handler is injected,
/// AwakeEx collects the blocks under the container, snapshots their positions as the reset state
/// and marks the cells they occupy. OnEnableEx and OnDisableEx subscribe and unsubscribe
/// OnRequestBlockMovement on the handler's OnMoveBlock event. A successful move sets the old cell
/// to 1 and the new cell to 0, shifts the block by blockMoveOffset and saves through
/// MinigamesHandler. Serialize and Deserialize write and read local positions in the enumeration
/// order of moveableBlocksSet.
/// </summary>
[UnityEngine.ExecuteInEditMode]
public class Minigame_MoveBlock : TelroDex.Minigames.AMinigame_PersistentData, TelroDex.Minigames.IMinigame_Resetable {
    [UnityEngine.SerializeField]
    private int blockSize = 2;
    [UnityEngine.SerializeField]
    private GridAreaStates moveAreaBlockedState;
    [UnityEngine.SerializeField]
    private UnityEngine.Transform moveableBlocksContainer;
    private System.Collections.Generic.HashSet<TelroDex.PointOfInterest> moveableBlocksSet;
    /// <summary>
    /// Local-position distance of one grid step, gridSize.x times blockSize; it stays -1 until
    /// CalcBlockMoveOffset runs and is also the divisor in CalcBlockGridIdx.
    /// </summary>
    private int blockMoveOffset = -1;
    /// <summary>
    /// Block positions that ResetMinigame restores; while this is null, a reset does nothing.
    /// </summary>
    private byte[] initialState;
    /// <summary>
    /// Cells last marked 0 for blocks, remembered so UpdateBlockOccupation can set them back to 1
    /// before marking the current ones.
    /// </summary>
    private System.Collections.Generic.List<UnityEngine.Vector2Int> tileIndicesOccupiedByBlocks;
    [ZALVETIA.Essentials.InjectedAttribute]
    private TelroDex.Minigames.Minigame_MoveBlock_InstructionHandler moveBlock_InstructionHandler;
    [UnityEngine.SerializeField]
    private string moveBlock_InstructionHandlerName;
    [ZALVETIA.Essentials.CheatGui.CheatGuiInvokable(true, true)]
    private void DEBUGONLY_ClearMinigameData() {
        TelroDex.Minigames.MinigamesHandler.DEBUGONLY_ClearMinigameData(this);
        ResetMinigame();
    }
    protected override System.Collections.IEnumerable AwakeEx() {
        // In edit mode no setup happens here; UpdateBlockOccupation builds its own block set when
        // gizmos are drawn.
        if (!UnityEngine.Application.isPlaying) {
            yield break;
        }
        yield return ZALVETIA.Essentials.InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out moveBlock_InstructionHandler, moveBlock_InstructionHandlerName, false, true, false));
        TelroDex.PointOfInterest[] blocks = moveableBlocksContainer.GetComponentsInChildren<TelroDex.PointOfInterest>();
        moveableBlocksSet = new System.Collections.Generic.HashSet<TelroDex.PointOfInterest>(blocks);
        // The snapshot is taken only if none exists, so an existing reset state is kept.
        if (initialState == null) {
            initialState = Serialize();
        }
        // Must run before UpdateBlockOccupation, because CalcBlockGridIdx divides by
        // blockMoveOffset.
        CalcBlockMoveOffset();
        tileIndicesOccupiedByBlocks = new System.Collections.Generic.List<UnityEngine.Vector2Int>();
        UpdateBlockOccupation();
    }
    protected override void OnEnableEx() {
        base.OnEnableEx();
        // Unity's bool conversion skips the subscription when the handler is missing or destroyed,
        // so no move requests arrive.
        if (moveBlock_InstructionHandler) {
            moveBlock_InstructionHandler.OnMoveBlock += OnRequestBlockMovement;
        }
    }
    protected override void OnDisableEx() {
        base.OnDisableEx();
        if (moveBlock_InstructionHandler) {
            moveBlock_InstructionHandler.OnMoveBlock -= OnRequestBlockMovement;
        }
    }
    public void ResetMinigame() {
        if (initialState != null) {
            Deserialize(initialState);
        }
    }
    /// <summary>
    /// Three results: null means the block is not in this minigame's set, false means the target
    /// cell is blocked, and true means the block moved.
    /// </summary>
    public System.Nullable<bool> OnRequestBlockMovement(TelroDex.PointOfInterest block, UnityEngine.Vector2Int direction) {
        if (moveableBlocksSet.Contains(block)) {
            return MoveBlockInDirection(block, direction);
        }
        return null;
    }
    private bool MoveBlockInDirection(TelroDex.PointOfInterest block, UnityEngine.Vector2Int direction) {
        UnityEngine.Vector2Int currentIdx = CalcBlockGridIdx(block.gameObject);
        UnityEngine.Vector2Int targetIdx = currentIdx + direction;
        // Example: a block at local (8, 0, 4) with blockMoveOffset 4 sits at cell (2, 1), and
        // direction (1, 0) targets cell (3, 1).
        if (IsAreaIdxBlocked(targetIdx)) {
            return false;
        }
        // Cell values: 1 is free, 0 holds a block, and -1 is never written here, so such cells
        // stay blocked.
        moveAreaBlockedState[currentIdx.x, currentIdx.y] = 1;
        moveAreaBlockedState[targetIdx.x, targetIdx.y] = 0;
        tileIndicesOccupiedByBlocks.Remove(currentIdx);
        tileIndicesOccupiedByBlocks.Add(targetIdx);
        // Grid y maps to local z; for example, direction (0, -1) with offset 4 moves the block by
        // (0, 0, -4).
        UnityEngine.Vector2Int offset = direction * blockMoveOffset;
        block.transform.localPosition += new UnityEngine.Vector3(offset.x, 0f, offset.y);
        // Progress is saved after every successful move.
        TelroDex.Minigames.MinigamesHandler.SaveMinigame(this);
        return true;
    }
    private UnityEngine.Vector2Int CalcBlockGridIdx(UnityEngine.GameObject block) {
        UnityEngine.Vector2Int position = new UnityEngine.Vector2Int(UnityEngine.Mathf.RoundToInt(block.transform.localPosition.x), UnityEngine.Mathf.RoundToInt(block.transform.localPosition.z));
        // Positions are rounded, then divided with integer truncation; for example, a local
        // position of (9, 0, 3) with offset 4 gives cell (2, 0).
        return new UnityEngine.Vector2Int(position.x / blockMoveOffset, position.y / blockMoveOffset);
    }
    private void CalcBlockMoveOffset() {
        // Example: gridSize.x 2 and blockSize 2 give an offset of 4.
        blockMoveOffset = TelroDex.LegoGrid.gridSize.x * blockSize;
    }
    private bool IsAreaIdxBlocked(UnityEngine.Vector2Int gridIdx) {
        int state = moveAreaBlockedState[gridIdx.x, gridIdx.y];
        return state == -1 || state == 0;
    }
    private void UpdateBlockOccupation() {
        // Does nothing when the state grid is empty or its Size and DimensionSize disagree.
        if (moveAreaBlockedState.Size != moveAreaBlockedState.DimensionSize || moveAreaBlockedState.Size == 0) {
            return;
        }
        // AwakeEx returns early in edit mode, so the block set is rebuilt here from the
        // container's children.
        if (!UnityEngine.Application.isPlaying) {
            TelroDex.PointOfInterest[] blocks = moveableBlocksContainer.GetComponentsInChildren<TelroDex.PointOfInterest>();
            moveableBlocksSet = new System.Collections.Generic.HashSet<TelroDex.PointOfInterest>(blocks);
            if (tileIndicesOccupiedByBlocks == null) {
                tileIndicesOccupiedByBlocks = new System.Collections.Generic.List<UnityEngine.Vector2Int>();
            }
        }
        // Old cells are freed before the current ones are marked, so a moved block leaves no stale
        // 0 behind.
        foreach (UnityEngine.Vector2Int tileIdx in tileIndicesOccupiedByBlocks) {
            moveAreaBlockedState[tileIdx.x, tileIdx.y] = 1;
        }
        tileIndicesOccupiedByBlocks.Clear();
        foreach (TelroDex.PointOfInterest block in moveableBlocksSet) {
            UnityEngine.Vector2Int blockIdx = CalcBlockGridIdx(block.gameObject);
            moveAreaBlockedState[blockIdx.x, blockIdx.y] = 0;
            tileIndicesOccupiedByBlocks.Add(blockIdx);
        }
    }
    public override byte[] Serialize() {
        UnitySerializer serializer = new UnitySerializer();
        // Writes one Vector3 per block in set order, so the byte layout depends on how the set
        // enumerates its blocks.
        foreach (TelroDex.PointOfInterest block in moveableBlocksSet) {
            UnitySerializer.Serialize(serializer, block.transform.localPosition);
        }
        return serializer.ByteArray;
    }
    public override void Deserialize(byte[] data) {
        UnitySerializer serializer = new UnitySerializer(data);
        foreach (TelroDex.PointOfInterest block in moveableBlocksSet) {
            block.transform.localPosition = UnitySerializer.DeserializeVector3(serializer);
        }
        // Recomputes cell occupation from the restored positions.
        UpdateBlockOccupation();
    }
    private void OnDrawGizmosSelected() {
        if (moveAreaBlockedState.Size != moveAreaBlockedState.DimensionSize || moveAreaBlockedState.Size == 0) {
            return;
        }
        // Recomputing on every draw lets Inspector edits to blockSize and block positions show up
        // in the state grid.
        CalcBlockMoveOffset();
        UpdateBlockOccupation();
    }
}

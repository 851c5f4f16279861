/*
 * Lays a conflict's challenges onto a fixed grid of pre-placed 3D nodes, moves and resizes a
 * selector box over chosen challenges, styles the lines between nodes by reachability, and flashes
 * the background on results. ShowChallenges assigns each node's challenge and builds the
 * challenge-to-node map, so it must run before GetNode, UpdateChallengeIcons, FindNodeById or
 * HideUnreachableLines give meaningful results. Its first call also captures the selector's base
 * scale that SelectChallenges uses. Nodes are indexed in columns of three rows, and DOTween drives
 * the animated moves and fades.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class ChallengeNodeField3d : MonoBehaviour {

    /// <summary>
    /// SetConflictCamera uses the grid width to centre narrower grids, and SelectChallenges uses
    /// the grid height to flip rows.
    /// </summary>
    private const int MAX_GRID_WIDTH = 8;
    private const int MAX_GRID_HEIGHT = 3;

    private const float GRID_NODE_SPACING = 20;
    private const float SELECTOR_SPEED = 0.500f;

    [Header("Camera Setup")]
    public Camera nodeFieldCamera;
    public Transform crewSelectMinimumTransform;
    public Transform crewSelectMaximumTransform;
    public Transform conflictTransform;

    [Header("DAG Setup")]
    public ChallengeNode3d[] nodes = null;
    public Transform selector = null;
    /// <summary>
    /// Despite its name, this only makes sure scalePerChallenge is captured once.
    /// </summary>
    private bool defaultCameraPositionSet = false;
    /// <summary>
    /// The selector's first-seen scale with y divided by 3; SelectChallenges multiplies y by the
    /// number of selected rows.
    /// </summary>
    private Vector3 scalePerChallenge;

    [Header("Background Setup")]
    public Renderer stars;
    public Renderer background = null;
    public Material[] backgroundMats;

    /// <summary>
    /// Rebuilt on every ShowChallenges call; until the first call it is null, so GetNode fails.
    /// </summary>
    private Dictionary<Conflict.Challenge,ChallengeNode3d> nodeByChallenge = null;

    void Awake() {
        // The camera starts disabled, and nothing here turns it back on.
        nodeFieldCamera.enabled = false;
    }

    public void UnselectAllNodes(){
        for ( int i = 0; i < nodes.Length; ++i ) {
            nodes[i].UnselectNode();
        }
    }

    public void SetupBackground ( bool starBool = true, string mat = "con_bg_blue" ) {
        // An explicit null falls back to the same default as an omitted argument.
        if ( mat == null ) mat = "con_bg_blue";
        background.material = FindMaterial( mat );
        if ( stars != null ) {
            // The star tint is copied from the background material's _StarColor, so the matching
            // background must be set first.
            if (starBool) stars.material.SetColor("_TintColor", background.material.GetColor("_StarColor"));
            stars.gameObject.SetActive(starBool);
        }
    }

    public Material FindMaterial ( string name ) {
        for ( int i = 0; i < backgroundMats.Length; ++i )
            if ( backgroundMats[i].name == name ) return backgroundMats[i];
        // Any unknown name falls back to the first material; an empty array throws
        // IndexOutOfRangeException.
        return backgroundMats[0];
    }

    public void ShowConflictProgress(Conflict.ConflictProgress conflict){
        ShowChallenges(conflict, conflict.crew);
        // Passing true makes challenges the crew already attempted show their results.
        HideUnreachableLines(conflict, true);
    }

    public void ShowChallenges(Conflict.ChallengeContainer container, Crew[] crew, bool crewSelect = false){
        if (!defaultCameraPositionSet) {
            defaultCameraPositionSet = true;
            // Captured only once, so the selector's later resizing never changes the base scale.
            scalePerChallenge = new Vector3(selector.localScale.x, selector.localScale.y / 3f, selector.localScale.z);
        }
        nodeByChallenge = new Dictionary<Conflict.Challenge, ChallengeNode3d>();
        List<ChallengeNode3d> unusedNodes = new List<ChallengeNode3d>(nodes);
        // Clearing every node drops challenges left over from an earlier container, so they are
        // ignored by the null checks in UpdateChallengeIcons and FindNodeById.
        for (int i = 0; i < nodes.Length; i++) {
            nodes[i].challenge = null;
        }
        for (int i = 0; i < container.Challenges.Count; i++) {
            Conflict.Challenge c = container.Challenges[i];
            // Example: grid_x 2, grid_y 1 gives index 7. A coordinate beyond the nodes array
            // throws.
            int index = c.grid_x*3 + c.grid_y;
            ChallengeNode3d node = nodes[index];
            node.gameObject.SetActive(true);
            node.Init(container, c, crew, crewSelect);
            // If two challenges share a cell, the later Init wins, but both keys map to the same
            // node.
            unusedNodes.Remove(node);
            nodeByChallenge[c] = node;
        }
        for (int i = 0; i < unusedNodes.Count; i++) {
            unusedNodes[i].gameObject.SetActive(false);
        }
    }

    public void SetConflictCamera(Vector3 basePos, int size){
        // Example: size 4 gives (8 - 4) * 20 / 2 = 40, so the camera moves 40 units left; size 8
        // gives no shift.
        float gridSize = (MAX_GRID_WIDTH - size) * GRID_NODE_SPACING / 2;
        Vector3 pos = new Vector3(basePos.x - gridSize, basePos.y, basePos.z);
        nodeFieldCamera.transform.position = pos;
    }

    public void UpdateChallengeIcons(Crew[] crew){
        for (int i = 0; i < nodes.Length; i++) {
            if(nodes[i].challenge != null){
                nodes[i].UpdateIcon(crew);
            }
        }
    }

    public void SelectChallenges(bool animate, params Conflict.Challenge[] challenges){
        if (challenges.Length > 0) {
            selector.gameObject.SetActive(true);
            float minX = challenges[0].grid_x;
            float minY = challenges[0].grid_y;
            float maxX = challenges[0].grid_x;
            float maxY = challenges[0].grid_y;
            for (int i = 1; i < challenges.Length; i++) {
                Conflict.Challenge c = challenges[i];
                minX = Mathf.Min(c.grid_x, minX);
                maxX = Mathf.Max(c.grid_x, maxX);
                minY = Mathf.Min(c.grid_y, minY);
                maxY = Mathf.Max(c.grid_y, maxY);
            }
            float width = maxX - minX + 1;
            float height = maxY - minY + 1;
            // Only y grows with the selection's row count; x stays 1, and the column span does not
            // change the scale.
            Vector3 scale = new Vector3(1, scalePerChallenge.y * height, scalePerChallenge.z);
            // Example: cells (1,0) and (3,2) give width 3 and height 3, centre (2,1), flipped row
            // 3-1-1=1, so pos (40, 0, -20).
            float posX = minX + (width-1)/2;
            float posY = minY + (height-1)/2;
            posY = MAX_GRID_HEIGHT - posY - 1;
            Vector3 pos = new Vector3(posX * GRID_NODE_SPACING, 0, posY * -GRID_NODE_SPACING);
            if (animate){
                // Larger selections move faster: a span of 3 takes 0.5 / 3 ≈ 0.167 seconds.
                float seconds = SELECTOR_SPEED / Mathf.Max(width, height);
                DG.Tweening.DOTween.To(()=> selector.localPosition, x => selector.localPosition = x, pos, seconds);
                DG.Tweening.DOTween.To(()=> selector.localScale, x => selector.localScale = x, scale, seconds);
            }
            else {
                selector.localPosition = pos;
                selector.localScale = scale;
            }
        }
        else {
            // An empty call hides the selector.
            selector.gameObject.SetActive(false);
        }
    }

    public void HideUnreachableLines(Conflict.ConflictProgress conflict, bool showResults){
        // Ends as the last result in the list, whose challenge roots the reachable set; an empty
        // results list throws at the recursion call.
        Conflict.ChallengeResult focusedResult = null;
        HashSet<Conflict.Challenge> crewChallenges = new HashSet<Conflict.Challenge>();
        for (int i = 0; i < conflict.results.Count; i++) {
            focusedResult = conflict.results[i];
            if (focusedResult.crew != 0)
                crewChallenges.Add(focusedResult.GetChallenge());
        }
        HashSet<Conflict.Challenge> availableChallenges = new HashSet<Conflict.Challenge>();
        // The root itself counts as reachable only when its result's crew is 0; its descendants
        // always count.
        CompileFutureChallengesRecursive(focusedResult.GetChallenge(), availableChallenges, focusedResult.crew == 0);
        for (int i = 0; i < nodes.Length; i++) {
            ChallengeNode3d node = nodes[i];
            Conflict.Challenge parentChallenge = node.challenge;
            if (parentChallenge != null) {
                // Reachable nodes are skipped, so their own results and lines stay as they are.
                if (availableChallenges.Contains(parentChallenge)) continue;
                else if (crewChallenges.Contains(parentChallenge) && showResults) {
                    Conflict.ChallengeResult parentResult = conflict.FindResultById(parentChallenge.id);
                    node.ShowResult(parentResult);
                    node.SetSelected(false);
                }
                for (int j = 0; j < parentChallenge.childChallenges.Count; j++) {
                    Conflict.Challenge childChallenge = parentChallenge.childChallenges[j];
                    // A line to a reachable child is shown as active only if the parent was
                    // crewed. Any other line gets completeLineColor when both of its ends were
                    // crewed.
                    if (availableChallenges.Contains(childChallenge))
                        node.SetLineToChildVisible(childChallenge, crewChallenges.Contains(parentChallenge) || availableChallenges.Contains(parentChallenge));
                    else {
                        node.SetLineToChildColor(childChallenge, crewChallenges.Contains(parentChallenge) && crewChallenges.Contains(childChallenge), node.completeLineColor);
                    }
                }
            }
        }
    }

    public void ShowResult(Conflict.ChallengeResult result){
        ChallengeNode3d node = GetNode(result.GetChallenge());
        node.ShowResult(result);
        node.SetSelected(false);
        // Runs the coroutine on this component, so disabling it cuts the flash short.
        StartCoroutine(ResultBackgroundFX(result.success));
    }

    public IEnumerator ResultBackgroundFX ( bool success ) {
        if ( success ) {
            // Raises the alpha to 0.5 over 0.3 seconds, waits for that ramp, then fades it to 0
            // over 1 second.
            background.material.DOFloat( 0.5f, "_SuccessAlpha", 0.3f );
            yield return new WaitForSeconds( 0.3f );
            background.material.DOFloat( 0f, "_SuccessAlpha", 1f );
        } else {
            background.material.DOFloat( 0.5f, "_FailureAlpha", 0.3f );
            yield return new WaitForSeconds( 0.3f );
            background.material.DOFloat( 0f, "_FailureAlpha", 1f );
        }
    }

    public ChallengeNode3d GetNode(Conflict.Challenge challenge){
        // Throws KeyNotFoundException for a challenge that is not in the current ShowChallenges
        // set.
        return nodeByChallenge[challenge];
    }

    /// <summary>
    /// A linear scan by id that returns null when nothing matches.
    /// </summary>
    public ChallengeNode3d FindNodeById(int id){
        for (int i = 0; i < nodes.Length; i++) {
            if(nodes[i].challenge != null && nodes[i].challenge.id == id){
                return nodes[i];
            }
        }
        return null;
    }

    private void CompileFutureChallengesRecursive(Conflict.Challenge challenge, HashSet<Conflict.Challenge> challenges, bool addSelf){
        if(addSelf)
            challenges.Add(challenge);
        // Depth-first; a descendant reached through several parents is visited again, and the
        // HashSet removes the duplicates.
        for (int i = 0; i < challenge.childChallenges.Count; i++)
            CompileFutureChallengesRecursive(challenge.childChallenges[i], challenges, true);
    }
}

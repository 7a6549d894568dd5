/*
 * Moves the player along a chain of patrol links, one waypoint path per link. Begin places the
 * player on the nearest node, takes a link from it, builds that link's path and moves activeNode
 * to the link's other end. Each Update advances this object's transform by FinalSpeed times
 * PlayerTime and copies the position to the player. CalculateNextPos spends that distance across
 * waypoints recursively and switches to the next link after the last waypoint. LateUpdate re-sends
 * the speed animation value after a character change.
 */
using System.Linq;
using UnityEngine;

//Desc: Provides Simple Control for the Player on a Path

public class PlayerPather : MonoBehaviour
{
    public PlayerController player;
    public PNode activeNode;
    public PLink activeLink;

    private bool markToUpdateAnim = false;

    private Vector3[] activePath;
    private int cIndex = 0;

    public void Begin(PlayerController player)
    {
        this.player = player;
        activeNode = PatrolManager.instance.GetClosestNode(player.position, PatrolManager.TraverseType.All);
        if (activeNode == null)
        {
            // With no starting node, the component removes itself and the player stays where it
            // was.
            Destroy(this);
            return;
        }
        player.transform.position = activeNode.pos;
        activeLink = activeNode.GetNext(PatrolManager.TraverseType.All);

        SetPath(activeLink.GeneratePath(activeNode, false).ToArray());

        // activeNode is swapped to the link's other end, so the next GetNext call starts from that
        // node.
        if (activeNode == activeLink.A)
            activeNode = activeLink.B;
        else
            activeNode = activeLink.A;
        player.Player.NewtonInfluence = 1.0f;

        player.Player.Anim.SetFloat(Player.SpeedHash, 1.0f);
    }

    private void OnEnable()
    {
        CharacterManager.onCharacterChange += CharacterChanged;
        if (player != null)
        {
            // Re-enabling a component that already has a player re-sends the speed value on the
            // next LateUpdate.
            markToUpdateAnim = true;
        }
    }

    private void OnDisable()
    {
        CharacterManager.onCharacterChange -= CharacterChanged;
    }

    private void CharacterChanged()
    {
        markToUpdateAnim = true;
    }

    private void SetPath(Vector3[] path)
    {
        activePath = path;
        cIndex = 0;
    }

    void Update()
    {
        if (player != null)
        {
            // Movement starts from this object's transform, not the player's, and the result is
            // then copied onto the player.
            CalculateNextPos(player.Player.FinalSpeed * TimeController.PlayerTime, transform.position);

            player.transform.position = transform.position;
        }
    }

    private void LateUpdate()
    {
        if (markToUpdateAnim)
        {
            player.Player.Anim.SetFloat(Player.SpeedHash, 1.0f);
            markToUpdateAnim = false;
        }
    }

    void CalculateNextPos(float dist, Vector3 lastPos)
    {
        // Distance to the current waypoint on the horizontal plane only, because the waypoint's y
        // is replaced by lastPos.y.
        float d = Vector3.Distance(lastPos, new Vector3(activePath[cIndex].x, lastPos.y, activePath[cIndex].z));

        // Passing the final waypoint moves on to the next link. For example, with dist 3 and d 1,
        // the new link's path is built and the remaining 2 is spent on it.
        if (dist > d && cIndex == activePath.Length - 1)
        {
            var reached = new Vector3(activePath[cIndex].x, lastPos.y, activePath[cIndex].z);
            activeLink = activeNode.GetNext(PatrolManager.TraverseType.All, activeLink);
            SetPath(activeLink.GeneratePath(activeNode, false).ToArray());
            if (activeNode == activeLink.A)
                activeNode = activeLink.B;
            else
                activeNode = activeLink.A;

            // The leftover distance starts from the point reached, the end of the last path.
            CalculateNextPos(dist - d, reached);

            return;
        }

        // Passing an intermediate waypoint advances cIndex. For example, dist 5 and d 2 recurse
        // with 3, starting from the waypoint just passed.
        if (dist > d)
        {
            float n = dist - d;
            cIndex++;
            CalculateNextPos(n, new Vector3(activePath[cIndex - 1].x, lastPos.y, activePath[cIndex - 1].z));
            return;
        }

        // The step goes from lastPos, the point reached so far this frame.
        var dir = (new Vector3(activePath[cIndex].x, lastPos.y, activePath[cIndex].z) - lastPos).normalized;

        // Here dist is at most d, so the object stops on or before the waypoint. When they are
        // equal it lands on the waypoint without advancing cIndex.
        transform.position = lastPos + dir * dist;

        RotateTowards(dir);
    }

    /// <summary>
    /// Unless force is set, turns a fraction of 10 times AITime of the way toward dir on each call.
    /// Force snaps straight to dir.
    /// </summary>
    public void RotateTowards(Vector3 dir, bool force = false)
    {
        // LookRotation cannot take a zero vector, which happens when the object already sits on
        // the waypoint.
        if (dir == Vector3.zero)
            return;
        Quaternion _lookRotation = transform.rotation;

        Quaternion qDir = Quaternion.LookRotation(dir);

        if (!force)
        {
            _lookRotation = Quaternion.Slerp(_lookRotation, qDir, 10f * TimeController.AITime);
            var rf = _lookRotation.eulerAngles;
            // Pitch and roll are cleared so only the yaw from the blend remains.
            rf.z = 0;
            rf.x = 0;
            _lookRotation = Quaternion.Euler(rf);
        }
        else
            _lookRotation = qDir;

        //Set Final Rotation
        transform.rotation = _lookRotation;
    }
}

/*
 * Keeps two 8-slot tables of player IDs, one for online seats and one for the starting grid, with
 * -1 marking a free slot. Seat calls find, claim and free entries in m_onlineSeatOrder, while grid
 * calls only write and search m_gridOrder.
 */
using UnityEngine;

public class PositionChooser : MonoBehaviour
{
    #region Member Variables

    private int[] m_onlineSeatOrder = new int[8];
    private int[] m_gridOrder = new int[8];

    #endregion Member Variables

    #region Functions

    #endregion Functions

    #region Unity Functions

    void Start()
    {
        for (int a = 0; a < m_onlineSeatOrder.Length; ++a)
        {
            m_onlineSeatOrder[a] = -1;
            m_gridOrder[a] = -1;
        }
    }
    void Update()
    {

    }

    #endregion Unity Functions

    #region Set Functions

    public void ClearAllSeats()
    {
        for (int a = 0; a < m_onlineSeatOrder.Length; ++a)
        {
            m_onlineSeatOrder[a] = -1;
            m_gridOrder[a] = -1;
        }
    }

    /// <summary>
    /// Returns the player's existing seat if it has one, else the first free one, or -1 when all
    /// eight are taken. With seats [5, -1, ...], AllocateSeat(9) gives 1 and AllocateSeat(5) gives
    /// 0.
    /// </summary>
    public int AllocateSeat(int photonPlayerID)
    {
        int index = FindSeatPosition(photonPlayerID);
        if (index == -1)
            index = SetSeatPosition(photonPlayerID);
        return index;
    }

    /// <summary>
    /// Overwrites whatever is in the slot; position must be 0 to 7, and an ID placed here may also
    /// remain in another slot.
    /// </summary>
    public void SetSeatPosition(int photonPlayerID, int position)
    {
        m_onlineSeatOrder[position] = photonPlayerID;
    }

    public int SetSeatPosition(int ID)
    {
        for (int a = 0; a < m_onlineSeatOrder.Length; ++a)
        {
            if (m_onlineSeatOrder[a] == -1)
            {
                m_onlineSeatOrder[a] = ID;
                return a;
            }
        }
        return -1;
    }

    /// <summary>
    /// Clears only the first matching seat and leaves the grid table as it is.
    /// </summary>
    public void FreeUpSeat(int photonPlayerID)
    {
        for (int a = 0; a < m_onlineSeatOrder.Length; ++a)
        {
            if (m_onlineSeatOrder[a] == photonPlayerID)
            {
                m_onlineSeatOrder[a] = -1;
                break;
            }
        }
    }

    public int FindSeatPosition(int ID)
    {
        for (int a = 0; a < m_onlineSeatOrder.Length; ++a)
        {
            if (m_onlineSeatOrder[a] == ID)
                return a;
        }
        return -1;
    }

    public void SetGridPosition(int ID, int position)
    {
        // A -1 from a find call can be passed straight in and is ignored.
        if (position < 0)
            return;

        m_gridOrder[position] = ID;
    }

    public int FindGridPosition(int ID)
    {
        for (int a = 0; a < m_gridOrder.Length; ++a)
        {
            if (m_gridOrder[a] == ID)
                return a;
        }
        return -1;
    }

    #endregion Set Functions
}

/*
 * Stores a fixed grid of booleans, packed eight cells to a byte in row-major order; the indexer
 * maps each cell to a byte and a bit within it.
 */
using UnityEngine;

using DisableLogging;

public class BitMatrix
{
    private int m_RowCount;
    private int m_ColumnCount;
    private byte[] m_Data;

    public BitMatrix(int rowCount, int columnCount)
    {
        m_RowCount = rowCount;
        m_ColumnCount = columnCount;

        int bitCount = m_RowCount * m_ColumnCount;
        // Rounds the bit count up to whole bytes: a 3 by 5 matrix has 15 bits, 15 >> 3 is 1, and
        // the remainder 7 adds one more byte, giving 2.
        int dataLength = bitCount >> 3;
        if ((bitCount % 8) != 0)
            ++dataLength;

        m_Data = new byte[dataLength];
    }

    public int RowCount
    {
        get { return m_RowCount; }
    }

    public int ColumnCount
    {
        get { return m_ColumnCount; }
    }

    public bool this[int rowIndex, int columnIndex]
    {
        get
        {
            // Cell (1, 2) in a 5-column matrix is bit 1*5+2 = 7, which is byte 7 >> 3 = 0, bit 7 %
            // 8 = 7.
            int index = rowIndex * m_ColumnCount + columnIndex; ;
            int subIndex = index % 8;
            index >>= 3;
            return (m_Data[index] & (1 << subIndex)) != 0;
        }
        set
        {
            int index = rowIndex * m_ColumnCount + columnIndex; ;
            int subIndex = index % 8;
            index >>= 3;
            //Clear Bit
            m_Data[index] &= (byte)~(1 << subIndex);
            //Set Bit
            if (value)
            {
                m_Data[index] |= (byte)(1 << subIndex);
            }
        }
    }
}

/*
 * Holds bit masks that choose which color and symbol indices are allowed. Membership tests read
 * the masks directly, while the lists used for enumeration and random picks are rebuilt lazily. A
 * list is rebuilt only when its public mask differs from the mask it was last built from, so the
 * masks can be edited at any time and the next list read or random pick catches up.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ColorsAndSymbolsConfig
{
    /// <summary>
    /// Bit i set means index i is allowed; the default sets bits 0 to 30.
    /// </summary>
    public int m_colorsMask = 0x7fffffff;
    public int m_symbolsMask = 0x7fffffff;

    private List<int>   m_colors = new List<int>();
    private List<int>   m_symbols = new List<int>();

    /// <summary>
    /// Mask the list was last built from; starting at -1 makes the first read with the default mask
    /// rebuild the list.
    /// </summary>
    private int m_lastColorsMask = -1;
    private int m_lastSymbolsMask = -1;

    public bool IsColorAllowed( int colorIndex )
    {
        // Out-of-range indices are rejected before the shift, so a negative index or one at or
        // past ColorsCount returns false whatever the mask holds.
        return ( ( colorIndex >= 0 ) && ( colorIndex < PuzzleData.Instance.ColorsCount ) ) ? ( ( (m_colorsMask >> colorIndex) & 1 ) != 0 ) : ( false );
    }

    public bool IsSymbolAllowed( int symbolIndex )
    {
        return ( ( symbolIndex >= 0 ) && ( symbolIndex < PuzzleData.Instance.SymbolsCount ) ) ? ( ( ( m_symbolsMask >> symbolIndex ) & 1 ) != 0 ) : ( false );
    }

    public List<int> AllowedColors
    {
        get
        {
            UpdateColors();
            return m_colors;
        }
    }

    public List<int> AllowedSymbols
    {
        get
        {
            UpdateSymbols();
            return m_symbols;
        }
    }

    public int GetRandomColor()
    {
        UpdateColors();
        // The int overload of Range excludes its upper bound, so every entry can be picked; at
        // least one color must be allowed, because an empty list makes index 0 throw.
        return m_colors[UnityEngine.Random.Range(0, m_colors.Count)];
    }

    public int GetRandomSymbol()
    {
        UpdateSymbols();
        return m_symbols[UnityEngine.Random.Range(0, m_symbols.Count)];
    }

    private void UpdateColors()
    {
        if ( m_lastColorsMask != m_colorsMask )
        {
            m_lastColorsMask = m_colorsMask;

            m_colors.Clear();
            // Example: mask 0b1011 with four colors yields the list 0, 1, 3.
            for ( int i = 0; i < PuzzleData.Instance.ColorsCount; ++i )
            {
                if ( ( m_colorsMask & ( 1 << i ) ) != 0 )
                {
                    m_colors.Add( i );
                }
            }
        }
    }

    private void UpdateSymbols()
    {
        if (m_lastSymbolsMask != m_symbolsMask)
        {
            m_lastSymbolsMask = m_symbolsMask;

            m_symbols.Clear();
            for (int i = 0; i < PuzzleData.Instance.SymbolsCount; ++i)
            {
                if ((m_symbolsMask & (1 << i)) != 0)
                {
                    m_symbols.Add(i);
                }
            }
        }
    }
}

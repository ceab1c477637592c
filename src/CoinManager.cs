/*
 * Pools coin objects and lays them out as text, drawing each character as a grid of coins. Awake
 * registers the single instance and creates m_MaxCoins inactive coins under a hidden child.
 * SpawnCoin and SpawnCoins take coins from that queue, and DestroyCoin and DestroyCoins give them
 * back. DestroyCoins also queues the emptied container for reuse. SpawnCoins walks the text and
 * calls one of two glyph builders per character. Both builders share the running x cursor
 * m_CharacterOffset, which SpawnCoins resets to zero first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CoinManager : MonoBehaviour 
{
    static CoinManager sm_CoinManager = null;

    /// <summary>
    /// Free coins, all inactive and parented under m_FreeObjectsParent.
    /// </summary>
    Queue<Transform> m_Coins = new Queue<Transform>();
    /// <summary>
    /// Emptied containers returned by DestroyCoins; SpawnCoins reuses these before creating new
    /// ones.
    /// </summary>
    Queue<GameObject> m_CoinParents = new Queue<GameObject>();

    Transform m_FreeObjectsParent;

    public int m_MaxCoins = 500;

    /// <summary>
    /// Both values are in local units. m_CoinSpacing is the grid step between coins within a glyph,
    /// and m_CharacterSpacing is the extra gap after each glyph.
    /// </summary>
    static float m_CharacterSpacing = 0.6f;
    static float m_CoinSpacing = 0.45f;

    float m_CharacterOffset;

    public GameObject m_OriginalCoin;

    Transform m_Transform;

    public delegate void CoinManagerDelegate();
    /// <summary>
    /// Invoked at the end of every SpawnCoins call that has subscribers.
    /// </summary>
    public static CoinManagerDelegate RandomizeCoinRotations;

    public static CoinManager Instance { get { return sm_CoinManager; } }
    public static float CharacterSpacing { get { return m_CharacterSpacing; } }
    public static float CoinSpacing { get { return m_CoinSpacing; } }

    void Awake()
    {
        // A second instance logs and returns before creating any coins. Its pool stays empty, and
        // Instance keeps pointing at the first instance.
        if (sm_CoinManager != null)
        {
            Debug.LogError("Multiple coin manager instances!");
            return;
        }
        sm_CoinManager = this;

        GameObject unusedCoins = new GameObject();
        unusedCoins.name = "Unused Coins";
        m_Transform = transform;
        m_FreeObjectsParent = unusedCoins.transform;
        m_FreeObjectsParent.parent = transform;
        // The holder is inactive, so pooled coins under it are inactive in the hierarchy.
        unusedCoins.SetActive(false);
        
        for (int i = 0; i < m_MaxCoins; i++)
        {
            GameObject coin = (GameObject)Instantiate(m_OriginalCoin);
            Transform coinTransform = coin.transform;
            coin.SetActive(false);
            coinTransform.parent = m_FreeObjectsParent.transform;
            m_Coins.Enqueue(coinTransform);
        }
    }

    public void DestroyCoins(Transform parentCoinObject)
    {
        // Taking the last child each time works because reparenting removes it from the container.
        // childCount drops by one per pass until the loop ends.
        while (parentCoinObject.childCount > 0)
        {
            Transform coin = parentCoinObject.GetChild(parentCoinObject.childCount - 1);
            coin.gameObject.SetActive(false);
            coin.parent = m_FreeObjectsParent;
            m_Coins.Enqueue(coin);
        }
        // The container goes back under the manager, is queued for reuse and is deactivated.
        parentCoinObject.parent = m_Transform;
        m_CoinParents.Enqueue(parentCoinObject.gameObject);
        parentCoinObject.gameObject.SetActive(false);
    }

    public void DestroyCoin(Transform coin)
    {
        coin.gameObject.SetActive(false);
        coin.parent = m_FreeObjectsParent;
        m_Coins.Enqueue(coin);
    }

    public Transform SpawnCoin(Vector3 position)
    {
        // Returns null after logging when the pool is empty. The coin keeps its current parent;
        // only its position and active flag are set.
        Transform coinTransform = null;
        if (m_Coins.Count > 0)
        {
            coinTransform = m_Coins.Dequeue();

            if (coinTransform != null)
            {
                coinTransform.position = position;
                coinTransform.gameObject.SetActive(true);
            }
            else
            {
                Debug.LogError("Failed to instantiate coin");
            }
        }
        else
        {
            Debug.LogError("Failed to instantiate coin");
        }
        return coinTransform;
    }

    public Transform SpawnCoins(Transform parentTransform, Vector3 localPosition, string text)
    {
        // Lowercasing lets upper-case letters use the same glyphs. Characters with no case below
        // add no coins and do not move the cursor.
        text = text.ToLower();
        GameObject container = null;
        if (m_CoinParents.Count > 0)
        {
            container = m_CoinParents.Dequeue();
        }
        else
        {
            container = new GameObject();
            container.name = "Coins";
        }
        Transform containerTransform = container.transform;
        // With no parent given, the container keeps whatever parent and position it already had,
        // such as a reused container's place under the manager.
        if (parentTransform)
        {
            containerTransform.parent = parentTransform;
            containerTransform.localPosition = localPosition;
        }
        // Left inactive here; the caller activates it once it is positioned.
        container.SetActive(false);

        m_CharacterOffset = 0;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            switch (c)
            {
                case '*':
                    SpawnCharacterCentered("-   --  --- ----", 4, 1.5f, containerTransform);
                    break;
                case '#':
                    SpawnCharacterCentered("------- --  -   ", 4, 1.5f, containerTransform);
                    break;
                case '=':
                    SpawnCharacter("--------        ", 4, containerTransform, 1.5f);
                    break;
                case 'a':
                    SpawnCharacter(" - - ----- -- -", 3, containerTransform);
                    break;
                case 'b':
                    SpawnCharacter("-- - --- - --- ", 3, containerTransform);
                    break;
                case 'c':
                    SpawnCharacter(" ---  -  -   --", 3, containerTransform);
                    break;
                case 'd':
                    SpawnCharacter("-- - -- -- --- ", 3, containerTransform);
                    break;
                case 'e':
                    SpawnCharacter("----  ----  ---", 3, containerTransform);
                    break;
                case 'f':
                    SpawnCharacter("----  -- -  -  ", 3, containerTransform);
                    break;
                case 'g':
                    SpawnCharacter("-----   - ---  -----", 4, containerTransform);
                    break;
                case 'h':
                    SpawnCharacter("- -- ----- -- -", 3, containerTransform);
                    break;
                case 'i':
                    SpawnCharacter("-----", 1, containerTransform);
                    break;
                case 'j':
                    SpawnCharacter("  -  -  -- ----", 3, containerTransform);
                    break;
                case 'k':
                    SpawnCharacter("- -- --- - -- -", 3, containerTransform);
                    break;
                case 'l':
                    SpawnCharacter("-  -  -  -  ---", 3, containerTransform);
                    break;
                case 'm':
                    SpawnCharacter("-   --- --- - --   --   -", 5, containerTransform);
                    break;
                case 'n':
                    SpawnCharacter("-   ---  -- - --  ---   -", 5, containerTransform);
                    break;
                case 'o':
                    SpawnCharacter(" -- -  --  --  - -- ", 4, containerTransform);
                    break;
                case 'p':
                    SpawnCharacter("-- - --- -  -  ", 3, containerTransform);
                    break;
                case 'q':
                    SpawnCharacter(" -- -  --  -- -- --", 4, containerTransform);
                    break;
                case 'r':
                    SpawnCharacter("-- - --- - -- -", 3, containerTransform);
                    break;
                case 's':
                    SpawnCharacter("----  ---  ----", 3, containerTransform);
                    break;
                case 't':
                    SpawnCharacter("--- -  -  -  - ", 3, containerTransform);
                    break;
                case 'u':
                    SpawnCharacter("- -- -- -- ----", 3, containerTransform);
                    break;
                case 'v':
                    SpawnCharacter("- -- -- -- - - ", 3, containerTransform);
                    break;
                case 'w':
                    SpawnCharacter("-   --   -- - --- ---   -", 5, containerTransform);
                    break;
                case 'x':
                    SpawnCharacter("- -- - - - -- -", 3, containerTransform);
                    break;
                case 'y':
                    SpawnCharacter("- -- - -  -  - ", 3, containerTransform);
                    break;
                case 'z':
                    SpawnCharacter("----   -  -  -  ---- ", 4, containerTransform);
                    break;
                case '!':
                    SpawnCharacter("--- -", 1, containerTransform);
                    break;
                case '-':
                    SpawnCharacter("-----", 5, containerTransform, 1.5f);
                    break;
                case '.':
                    SpawnCharacter("      - -  - -      ", 5, containerTransform, 1, 1.5f);
                    break;
                case '^':
                    SpawnCharacter("   -     - -   -   - -     -", 7, containerTransform, 1.5f, 1f);
                    break;
                case ' ':
                    // A space moves the cursor by two coin steps plus the glyph gap: 0.45 × 2 +
                    // 0.6 = 1.5.
                    m_CharacterOffset += (m_CoinSpacing * 2) + m_CharacterSpacing;
                    break;
                default:
                    break;
            }
        }

        if (RandomizeCoinRotations != null)
        {
            RandomizeCoinRotations.Invoke();
        }

        return containerTransform;
    }

    void SpawnCharacter(string array, int arrayWidth, Transform parentObject, float spacingScalar = 1.0f, float ySpacingScalar = 1.0f)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] != ' ')
            {
                // The glyph string is a grid read row by row, with arrayWidth cells per row, and
                // each non-space cell gets a coin. For width 3 and index 7, x = 1 and y = 2.
                int x = i % arrayWidth;
                int y = (i - x) / arrayWidth;

                // An empty pool gives no coin, which is logged below.
                Transform coin = m_Coins.Count > 0 ? m_Coins.Dequeue() : null;
                if (coin != null)
                {
                    coin.parent = parentObject;
                    coin.gameObject.SetActive(true);
                    // Rows go downward. The cursor is multiplied by spacingScalar along with the
                    // column, so a scaled glyph is also placed further along; ySpacingScalar
                    // stretches rows only.
                    coin.localPosition = new Vector3(x * m_CoinSpacing * spacingScalar + m_CharacterOffset * spacingScalar, y * -m_CoinSpacing * spacingScalar * ySpacingScalar, 0);
                }
                else
                {
                    Debug.LogError("Failed to instantiate coin");
                }
            }
        }
        // The advance ignores spacingScalar: a width-3 glyph moves the cursor 3 × 0.45 + 0.6 =
        // 1.95.
        m_CharacterOffset = m_CharacterOffset + (arrayWidth * m_CoinSpacing) + m_CharacterSpacing;
    }

    void SpawnCharacterCentered(string array, int arrayWidth, float spacingScalar, Transform parentObject)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] != ' ')
            {
                int x = i % arrayWidth;
                int y = (i - x) / arrayWidth;

                // Each row shifts right by a share that shrinks row by row. For width 4 and 16
                // cells the scalar is 0.5, 0.375, 0.25 and 0.125 for rows 0 to 3. With
                // spacingScalar 1.5 this gives shifts from 1.35 down to 0.3375.
                float arrayWidthScalar = 1.0f - y * (arrayWidth / (float)array.Length);
                arrayWidthScalar = arrayWidthScalar * 0.5f;

                Transform coin = m_Coins.Dequeue();
                if (coin != null)
                {
                    coin.parent = parentObject;
                    coin.gameObject.SetActive(true);
                    // Unlike in SpawnCharacter, the cursor here is not multiplied by
                    // spacingScalar.
                    coin.localPosition = new Vector3(x * m_CoinSpacing * spacingScalar + m_CharacterOffset + arrayWidthScalar * m_CoinSpacing * spacingScalar * arrayWidth, y * -m_CoinSpacing * spacingScalar, 0);
                }
                else
                {
                    Debug.LogError("Failed to instantiate coin");
                }
            }
        }
        m_CharacterOffset = m_CharacterOffset + (arrayWidth * m_CoinSpacing) + m_CharacterSpacing;
    }
}

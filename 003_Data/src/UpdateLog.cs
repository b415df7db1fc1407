/*
 * Builds the list of update blocks and starts their fade-ins on GameUI's coroutine runner. It then
 * waits until layout has resized every block and sets the scroll area height to fit them.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UpdateLog : MonoBehaviour
{
    [ReadOnly]
    [SerializeField]  private List<UpdateBlock> logFields = new List<UpdateBlock>();

    [SerializeField] private UpdateBlock block;

    [SerializeField] private LayoutElement scrollAreaLayoutElement;
    [SerializeField] private RectTransform scrollbar;

    private bool _isInitialized;

    private const float AdditionalSpace = 100;
    private const float SpacingBetweenBlocks = 15f;
    private const float MaxHeight = 1100f;
    private const float ScrollWidth = 21f;


    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    public void StartAnimation()
    {
        if (!_isInitialized)
        {
            return;
        }
        // These coroutines run on GameUI.I, so StopAllCoroutines in OnDestroy does not stop them.
        foreach (UpdateBlock logField in logFields)
        {
            GameUI.I.StartCoroutine(logField.ShowBlock());
        }
    }

    public void Initialize(int whatsNewInfoAmount)
    {
        if (_isInitialized)
        {
            return;
        }

        // With zero entries, one placeholder block is added and the method returns. It does not
        // mark itself initialized, start the animation or set the size.
        if(whatsNewInfoAmount == 0)
        {
           
            block = Instantiate(block, transform);
            logFields.Add(block);
            logFields[0].Initialize("noNewContent", "");
            return;
        }
  
        for (int i = 0; i < whatsNewInfoAmount; i++)
        {
            // Each clone is made from the previous clone because block is reassigned. Indexing by
            // i assumes logFields starts empty.
            block = Instantiate(block, transform);
            logFields.Add(block);
            logFields[i].Initialize("whatsNewBlockTitle" + (i + 1), "whatsNewDescription" + (i + 1));
        }

        _isInitialized = true;
        StartAnimation();
        GameUI.I.StartCoroutine(SetupWaiting());
    }

    private IEnumerator SetupWaiting()
    {
        // Waits until every block's height exceeds its initial height.
        yield return new WaitWhile(() => !logFields.TrueForAll(x => x.SizeSet()));
        yield return new WaitForEndOfFrame();
        UpdateCanvas();
        yield return null;
    }

    private void UpdateCanvas()
    {
        float height = 0;
        logFields.ForEach(x => height += x.GetComponent<RectTransform>().sizeDelta.y);

        height += logFields.Count * SpacingBetweenBlocks;
        
        // If the total would exceed 1100, the sizes are left unchanged. For example, three blocks
        // of height 200 give 600 + 45 + 100 = 745, which is applied.
        if (height + AdditionalSpace > MaxHeight)
        {
            return;
        }

        scrollAreaLayoutElement.preferredHeight =  height + AdditionalSpace;
        scrollbar.sizeDelta = new Vector2(ScrollWidth, height + AdditionalSpace);

    }
}

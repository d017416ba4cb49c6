/*
 * Shows quest tracker text with a typewriter effect. For each new text it makes the panel visible
 * through an animator bool, erases the old text from the end one character at a time, types the
 * new text in, holds it, then hides the panel. Each call owns a CancellationTokenSource. A newer
 * call or disabling the object cancels the running call, which then jumps straight to its target
 * text and stops.
 */
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using TMPro;
using UnityEngine;
using CancellationTokenSource = System.Threading.CancellationTokenSource;

public class QuestTrackerTextUpdater : AUITextUpdater
{
    [SerializeField] private float textRemoveTime = 0.5f;
    [SerializeField] private float textWriteTime = 1f;
    [SerializeField] private float newTextShowTime = 3f;
    
    [SerializeField] private Animator animator;
    [SerializeField] private string aniVisibilityParameter;
    
    /// <summary>
    /// Token source of the call that is currently animating; each UpdateText call replaces it, and
    /// its finally block clears it only while it is still current.
    /// </summary>
    private CancellationTokenSource cts;
    
    private bool successfullyShownText;

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        
        cts?.Cancel();
        cts = null;
    }

    protected override async void UpdateText(string newText)
    {
        if(cts != null)
            cts?.Cancel();
        
        var currentText = uiText.text;
        
        // The same text after a completed showing is ignored; after an interrupted showing it is
        // shown again briefly.
        if(currentText == newText && successfullyShownText)
            return;
        
        cts = new CancellationTokenSource();
        // Kept locally because cts may already belong to a newer call by the time this call
        // resumes.
        var callCts = cts;
        
        try
        {
            animator.SetBool(aniVisibilityParameter, true);
            if(callCts.IsCancellationRequested)
                return;

            if(currentText == newText)
            {
                await Task.Delay((int)(newTextShowTime * 1000), callCts.Token);
                if(callCts.IsCancellationRequested)
                    return;
                animator.SetBool(aniVisibilityParameter, false);
                return;
            }
            
            // remove current text completely
            if(currentText != newText && !string.IsNullOrWhiteSpace(currentText))
            {
                if(textRemoveTime == 0f)
                {
                    // set to empty string immediately
                    uiText.text = "";
                }
                else
                {
                    // slowly remove text
                    float time = 0f;
                    var length = currentText.Length;
                    for(var i = 0; i < length; )
                    {
                        time += Time.deltaTime;
                        // One character goes every textRemoveTime / length seconds, timed by
                        // summing Time.deltaTime across yields: 0.5 s over 10 characters removes
                        // one every 0.05 s.
                        if(time > textRemoveTime / length)
                        {
                            time = 0f;
                            // The slice ..^++i drops the last i characters, so the visible text
                            // shrinks from its end.
                            uiText.text = currentText[..^++i];
                        }
                
                        await Task.Yield();
                        if(callCts.IsCancellationRequested)
                        {
                            // On cancel the label jumps straight to this call's target text.
                            uiText.text = newText;
                            return;
                        }
                    }
                }
            }

            // write new text
            if(!string.IsNullOrWhiteSpace(newText))
            {
                if(textWriteTime == 0f)
                {
                    // instant
                    uiText.text = newText;
                }
                else
                {
                    // slowly write text
                    float time = 0f;
                    var length = newText.Length;
                    for(var i = 0; i < length;)
                    {
                        time += Time.deltaTime;
                        // Same pacing as removal: 1 s over 20 characters adds one character every
                        // 0.05 s.
                        if(time > textWriteTime / length)
                        {
                            time = 0f; 
                            uiText.text += newText[i++];
                        }
                
                        await Task.Yield();
                        if(callCts.IsCancellationRequested)
                        {
                            uiText.text = newText;
                            return;
                        }
                    }
                }

                // remain at new text for certain amount of time
                await Task.Delay((int)(newTextShowTime * 1000), callCts.Token);
            }
            
            // Also reached when newText is blank, so a blank quest text is only erased and then
            // hidden.
            animator.SetBool(aniVisibilityParameter, false);
        }
        catch(TaskCanceledException)
        {
            return;
        }
        finally
        {
            // Marks the text as shown only if this call ran to the end without being cancelled;
            // a newer call's token is left to that call.
            successfullyShownText = !callCts.IsCancellationRequested;
            callCts.Dispose();
            if(cts == callCts)
                cts = null;
        }
    }
}

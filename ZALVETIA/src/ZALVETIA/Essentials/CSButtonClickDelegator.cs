namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Owns the Button or Toggle for the CSButtons below it and passes each click on to the enabled
    /// one with the highest InvokePriority.
    /// </summary>
    public class CSButtonClickDelegator : CSButton
    {
        protected override void OnClicked()
        {
            CSButton target = null;
            foreach (var button in GetComponentsInChildren<CSButton>())
            {
                if (button.ClickDelegator != this || !button.IsEnabledInHierarchy)
                {
                    continue;
                }
                if (target == null || button.InvokePriority > target.InvokePriority)
                {
                    target = button;
                }
            }

            if (target != null)
            {
                target.InvokeDelegatedClick();
            }
        }
    }
}

/*
 * Generic Visibility bases that resolve one, two or three typed sources while awaking, each looked
 * up by its own serialized name. Each variant hands the base AwakeEx plus one GetService call per
 * source to a single InitializationBehaviour.WaitAll and yields the result. The resolved objects
 * reach the Source fields through out parameters, so subclasses should read them only after
 * AwakeEx has run.
 */
using System.Collections;
using UnityEngine;

namespace ZALVETIA.Essentials {
  public abstract class Visibility<T> : Visibility {
    /// <summary>
    /// Name passed to GetService to choose which T to resolve.
    /// </summary>
    [SerializeField] protected string SourceName;
    /// <summary>
    /// Filled through the out parameter of GetService in AwakeEx rather than set in the inspector.
    /// </summary>
    [Injected]       protected T      Source;

    protected override IEnumerable AwakeEx() {
      // Source is assigned during the GetService call itself, while WaitAll's arguments are still
      // being evaluated.
      yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
                                                   this.GetService(out Source,
                                                                   SourceName,
                                                                   false, true, true));
    }
  }
  /// <summary>
  /// Same pattern with a second independent source, each paired with its own name field.
  /// </summary>
  public abstract class Visibility<T, T2> : Visibility {
    [SerializeField] protected string SourceName;
    [Injected]       protected T      Source;

    [SerializeField] protected string Source2Name;
    [Injected]       protected T2     Source2;

    protected override IEnumerable AwakeEx() {
      // Arguments are evaluated left to right, so Source is assigned before the GetService call
      // for Source2 begins.
      yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
                                                   this.GetService(out Source,
                                                                   SourceName,
                                                                   false, true, true),
                                                   this.GetService(out Source2,
                                                                   Source2Name,
                                                                   false, true, true));
    }
  }
  /// <summary>
  /// Three-source variant; each added source repeats a name field, an injected field and one more
  /// GetService argument.
  /// </summary>
  public abstract class Visibility<T, T2, T3> : Visibility {
    [SerializeField] protected string SourceName;
    [Injected]       protected T      Source;

    [SerializeField] protected string Source2Name;
    [Injected]       protected T2     Source2;

    [SerializeField] protected string Source3Name;
    [Injected]       protected T3     Source3;

    protected override IEnumerable AwakeEx() {
      // All three lookups pass the same trailing flags, so the sources differ only in their type
      // and name.
      yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
                                                   this.GetService(out Source,
                                                                   SourceName,
                                                                   false, true, true),
                                                   this.GetService(out Source2,
                                                                   Source2Name,
                                                                   false, true, true),
                                                   this.GetService(out Source3,
                                                                   Source3Name,
                                                                   false, true, true));
    }
  }
}

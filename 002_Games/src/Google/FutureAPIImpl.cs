/*
 * Internal generic view of a pending call: Pending, a GoogleSignInStatusCode, and Result.
 */
namespace Google
{
  internal interface FutureAPIImpl<T>
  {
    bool Pending { get; }

    GoogleSignInStatusCode Status { get; }

    T Result { get; }
  }
}

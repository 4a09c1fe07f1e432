/*
 * Wraps a native payment service object so that native code can report payment events (consume,
 * move, verify, report, deliver, redeem, purchase, progress and errors) to managed delegates. The
 * constructor hands the upcast pointer to the Payment base, keeps this class's own pointer, and
 * registers fourteen function pointers with the native side. Each native event arrives at a static
 * entry point together with an IntPtr that is turned back into a GCHandle to recover the caller's
 * delegate. Payment.Info pointers are wrapped without taking ownership, and the matching public
 * On* method then checks for a pending exception and a null delegate before invoking the delegate.
 * Dispose clears the stored pointer and then defers to the base class.
 */
namespace Ralriro {

using System;
using System.Runtime.InteropServices;

public class ServicePayment : Payment {
  /// <summary>
  /// The base receives the pointer converted by ServicePayment_Upcast, and cMemoryOwn is forwarded
  /// to it unchanged. swigCPtr must be assigned before SwigDirectorConnect and AddRef run, because
  /// both pass it to native code. With IntPtr.Zero still in place, the callbacks and the reference
  /// call would target no object.
  /// </summary>
  internal ServicePayment(IntPtr cPtr, bool cMemoryOwn) : base(RCSSDKPINVOKE.ServicePayment_Upcast(cPtr), cMemoryOwn) {
    swigCPtr = cPtr;
    SwigDirectorConnect();
    AddRef();
  }

  /// <summary>
  /// Maps a null wrapper to IntPtr.Zero, so callers can pass an absent ServicePayment to native
  /// code without checking for null first.
  /// </summary>
  internal static IntPtr getCPtr(ServicePayment obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  /// <summary>
  /// The finalizer runs only if Dispose was never called, because Dispose suppresses finalization.
  /// </summary>
  ~ServicePayment() {
    Dispose();
  }

  /// <summary>
  /// Locks on the instance so that a Dispose call and the finalizer cannot interleave on the
  /// pointer. Clearing swigCPtr makes getCPtr return IntPtr.Zero afterwards, and the check lets
  /// repeated calls pass harmlessly here. Whatever remains to be released is left to base.Dispose,
  /// which is still called on every invocation.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if (swigCPtr != IntPtr.Zero) {
        swigCPtr = IntPtr.Zero;
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>
  /// Passes this object's own pointer, not the upcast base pointer, to the native
  /// ServicePayment_AddRef entry point. The constructor calls it once, after the callbacks are
  /// connected.
  /// </summary>
  internal void AddRef() {
    RCSSDKPINVOKE.ServicePayment_AddRef(swigCPtr);
  }

  /// <summary>
  /// The public callback signatures follow. Success variants carry identifiers such as a voucher id
  /// or product id. Error variants add an int status ahead of the item that failed.
  /// </summary>
  public
 delegate
  void ConsumeSuccessCallback(string voucherId);

  public delegate void MoveSuccessCallback(string sourceAccessToken);

  public delegate void VerifySuccessCallback(string productId, int timeout);

  public delegate void SuccessCallback(string providerName);

  public delegate void ConsumeErrorCallback(int status, string voucherId);

  public delegate void ProgressCallback(Payment.Info purchaseInProgess);

  public delegate void ReportSuccessCallback(string productId);

  public delegate void PurchaseErrorCallback(int status, Payment.Info failedPurchase);

  public delegate void DeliverSuccessCallback(string voucherId);

  public delegate void RedeemSuccessCallback(string code, string voucherId);

  public delegate void PurchaseSuccessCallback(Payment.Info succeededPurchase);

  public delegate void MoveErrorCallback(int status, string sourceAccessToken);

  public delegate void RedeemErrorCallback(int status, string failedCode);

  public delegate void ErrorCallback(int status, string errorMessage);

  /// <summary>
  /// Each On* method first rethrows any exception recorded by RCSSDK.SWIGPendingException, so an
  /// earlier native failure surfaces before the user delegate runs. After that, a null delegate
  /// raises ArgumentNullException("cb") rather than a NullReferenceException. The thirteen methods
  /// that follow repeat this same order.
  /// </summary>
  public static void OnConsumeSuccessCallback(ConsumeSuccessCallback cb, string voucherId) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(voucherId);
  }

  public static void OnMoveSuccessCallback(MoveSuccessCallback cb, string sourceAccessToken) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(sourceAccessToken);
  }

  public static void OnVerifySuccessCallback(VerifySuccessCallback cb, string productId, int timeout) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(productId, timeout);
  }

  public static void OnSuccessCallback(SuccessCallback cb, string providerName) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(providerName);
  }

  public static void OnConsumeErrorCallback(ConsumeErrorCallback cb, int status, string voucherId) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(status, voucherId);
  }

  /// <summary>
  /// The Info argument reaches here already wrapped, by SwigDirectorOnProgressCallback, as a
  /// non-owning Payment.Info.
  /// </summary>
  public static void OnProgressCallback(ProgressCallback cb, Payment.Info purchaseInProgess) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(purchaseInProgess);
  }

  public static void OnReportSuccessCallback(ReportSuccessCallback cb, string productId) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(productId);
  }

  /// <summary>
  /// The status and the failed purchase are passed straight through. Any meaning of the status code
  /// is left to the delegate.
  /// </summary>
  public static void OnPurchaseErrorCallback(PurchaseErrorCallback cb, int status, Payment.Info failedPurchase) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(status, failedPurchase);
  }

  public static void OnDeliverSuccessCallback(DeliverSuccessCallback cb, string voucherId) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(voucherId);
  }

  public static void OnRedeemSuccessCallback(RedeemSuccessCallback cb, string code, string voucherId) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(code, voucherId);
  }

  public static void OnPurchaseSuccessCallback(PurchaseSuccessCallback cb, Payment.Info succeededPurchase) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(succeededPurchase);
  }

  public static void OnMoveErrorCallback(MoveErrorCallback cb, int status, string sourceAccessToken) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(status, sourceAccessToken);
  }

  public static void OnRedeemErrorCallback(RedeemErrorCallback cb, int status, string failedCode) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(status, failedCode);
  }

  public static void OnErrorCallback(ErrorCallback cb, int status, string errorMessage) {
    if (RCSSDK.SWIGPendingException.Pending) throw RCSSDK.SWIGPendingException.Retrieve();
    if (cb == null) throw new System.ArgumentNullException("cb");
    cb(status, errorMessage);
  }

  /// <summary>
  /// Each static entry point is wrapped in a delegate and stored in a field.
  /// GetFunctionPointerForDelegate does not keep its delegate alive, so an unstored delegate could
  /// be collected while native code still holds its pointer. The fourteen pointers are passed
  /// positionally, so their order here must match the slot order that
  /// ServicePayment_director_connect expects.
  /// </summary>
  private void SwigDirectorConnect() {
    swigDelegate0 = new SwigDelegateServicePayment_0(SwigDirectorOnConsumeSuccessCallback);
    swigDelegate1 = new SwigDelegateServicePayment_1(SwigDirectorOnMoveSuccessCallback);
    swigDelegate2 = new SwigDelegateServicePayment_2(SwigDirectorOnVerifySuccessCallback);
    swigDelegate3 = new SwigDelegateServicePayment_3(SwigDirectorOnSuccessCallback);
    swigDelegate4 = new SwigDelegateServicePayment_4(SwigDirectorOnConsumeErrorCallback);
    swigDelegate5 = new SwigDelegateServicePayment_5(SwigDirectorOnProgressCallback);
    swigDelegate6 = new SwigDelegateServicePayment_6(SwigDirectorOnReportSuccessCallback);
    swigDelegate7 = new SwigDelegateServicePayment_7(SwigDirectorOnPurchaseErrorCallback);
    swigDelegate8 = new SwigDelegateServicePayment_8(SwigDirectorOnDeliverSuccessCallback);
    swigDelegate9 = new SwigDelegateServicePayment_9(SwigDirectorOnRedeemSuccessCallback);
    swigDelegate10 = new SwigDelegateServicePayment_10(SwigDirectorOnPurchaseSuccessCallback);
    swigDelegate11 = new SwigDelegateServicePayment_11(SwigDirectorOnMoveErrorCallback);
    swigDelegate12 = new SwigDelegateServicePayment_12(SwigDirectorOnRedeemErrorCallback);
    swigDelegate13 = new SwigDelegateServicePayment_13(SwigDirectorOnErrorCallback);
    RCSSDKPINVOKE.ServicePayment_director_connect(swigCPtr, Marshal.GetFunctionPointerForDelegate(swigDelegate0), Marshal.GetFunctionPointerForDelegate(swigDelegate1), Marshal.GetFunctionPointerForDelegate(swigDelegate2), Marshal.GetFunctionPointerForDelegate(swigDelegate3), Marshal.GetFunctionPointerForDelegate(swigDelegate4), Marshal.GetFunctionPointerForDelegate(swigDelegate5), Marshal.GetFunctionPointerForDelegate(swigDelegate6), Marshal.GetFunctionPointerForDelegate(swigDelegate7), Marshal.GetFunctionPointerForDelegate(swigDelegate8), Marshal.GetFunctionPointerForDelegate(swigDelegate9), Marshal.GetFunctionPointerForDelegate(swigDelegate10), Marshal.GetFunctionPointerForDelegate(swigDelegate11), Marshal.GetFunctionPointerForDelegate(swigDelegate12), Marshal.GetFunctionPointerForDelegate(swigDelegate13));
  }

  /// <summary>
  /// Looks up an instance method of any visibility by exact name and parameter types on the runtime
  /// type. It returns true only when the method's declaring type is a strict subclass of
  /// ServicePayment. A method declared on ServicePayment itself therefore yields false, because
  /// IsSubclassOf excludes the type itself.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ServicePayment));
    return hasDerivedMethod;
  }

  /// <summary>
  /// MonoPInvokeCallback marks the method as callable from native code under ahead-of-time
  /// compilation, and such callbacks have to be static. The instance is therefore not available
  /// here, and the target delegate comes from the handle. The cast fails with InvalidCastException
  /// if the handle's target is a different delegate type. A handle with a null target ends in
  /// ArgumentNullException from OnConsumeSuccessCallback.
  /// </summary>
  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_0))]
  private static
 void SwigDirectorOnConsumeSuccessCallback(IntPtr cb, string voucherId) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    ConsumeSuccessCallback cbDelegate = (ConsumeSuccessCallback)gch.Target;
    OnConsumeSuccessCallback(cbDelegate, voucherId);
  }

  /// <summary>
  /// Same handle-to-delegate path as above. The access token string is forwarded unchanged.
  /// </summary>
  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_1))]
  private static void SwigDirectorOnMoveSuccessCallback(IntPtr cb, string sourceAccessToken) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    MoveSuccessCallback cbDelegate = (MoveSuccessCallback)gch.Target;
    OnMoveSuccessCallback(cbDelegate, sourceAccessToken);
  }

  /// <summary>
  /// The productId and the int timeout are forwarded in the same order the native side supplies
  /// them.
  /// </summary>
  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_2))]
  private static void SwigDirectorOnVerifySuccessCallback(IntPtr cb, string productId, int timeout) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    VerifySuccessCallback cbDelegate = (VerifySuccessCallback)gch.Target;
    OnVerifySuccessCallback(cbDelegate, productId, timeout);
  }

  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_3))]
  private static
 void SwigDirectorOnSuccessCallback(IntPtr cb, string providerName) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    SuccessCallback cbDelegate = (SuccessCallback)gch.Target;
    OnSuccessCallback(cbDelegate, providerName);
  }

  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_4))]
  private static
 void SwigDirectorOnConsumeErrorCallback(IntPtr cb, int status, string voucherId) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    ConsumeErrorCallback cbDelegate = (ConsumeErrorCallback)gch.Target;
    OnConsumeErrorCallback(cbDelegate, status, voucherId);
  }

  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_5))]
  private static
 void SwigDirectorOnProgressCallback(IntPtr cb, IntPtr purchaseInProgess) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    ProgressCallback cbDelegate = (ProgressCallback)gch.Target;
    // The false argument makes the wrapper non-owning, so disposing or finalizing it does not
    // release the native Info, which stays with the native caller.
    Payment.Info CreatedpurchaseInProgess = new Payment.Info(purchaseInProgess, false);
    OnProgressCallback(cbDelegate, CreatedpurchaseInProgess);
  }

  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_6))]
  private static
 void SwigDirectorOnReportSuccessCallback(IntPtr cb, string productId) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    ReportSuccessCallback cbDelegate = (ReportSuccessCallback)gch.Target;
    OnReportSuccessCallback(cbDelegate, productId);
  }

  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_7))]
  private static
 void SwigDirectorOnPurchaseErrorCallback(IntPtr cb, int status, IntPtr failedPurchase) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    PurchaseErrorCallback cbDelegate = (PurchaseErrorCallback)gch.Target;
    Payment.Info CreatedfailedPurchase = new Payment.Info(failedPurchase, false);
    OnPurchaseErrorCallback(cbDelegate, status, CreatedfailedPurchase);
  }

  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_8))]
  private static
 void SwigDirectorOnDeliverSuccessCallback(IntPtr cb, string voucherId) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    DeliverSuccessCallback cbDelegate = (DeliverSuccessCallback)gch.Target;
    OnDeliverSuccessCallback(cbDelegate, voucherId);
  }

  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_9))]
  private static
 void SwigDirectorOnRedeemSuccessCallback(IntPtr cb, string code, string voucherId) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    RedeemSuccessCallback cbDelegate = (RedeemSuccessCallback)gch.Target;
    OnRedeemSuccessCallback(cbDelegate, code, voucherId);
  }

  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_10))]
  private static void SwigDirectorOnPurchaseSuccessCallback(IntPtr cb, IntPtr succeededPurchase) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    PurchaseSuccessCallback cbDelegate = (PurchaseSuccessCallback)gch.Target;
    Payment.Info CreatedsucceededPurchase = new Payment.Info(succeededPurchase, false);
    OnPurchaseSuccessCallback(cbDelegate, CreatedsucceededPurchase);
  }

  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_11))]
  private static
 void SwigDirectorOnMoveErrorCallback(IntPtr cb, int status, string sourceAccessToken) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    MoveErrorCallback cbDelegate = (MoveErrorCallback)gch.Target;
    OnMoveErrorCallback(cbDelegate, status, sourceAccessToken);
  }

  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_12))]
  private static
 void SwigDirectorOnRedeemErrorCallback(IntPtr cb, int status, string failedCode) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    RedeemErrorCallback cbDelegate = (RedeemErrorCallback)gch.Target;
    OnRedeemErrorCallback(cbDelegate, status, failedCode);
  }

  [MonoPInvokeCallback(typeof(SwigDelegateServicePayment_13))]
  private static
 void SwigDirectorOnErrorCallback(IntPtr cb, int status, string errorMessage) {
    GCHandle gch = GCHandle.FromIntPtr(cb);
    ErrorCallback cbDelegate = (ErrorCallback)gch.Target;
    OnErrorCallback(cbDelegate, status, errorMessage);
  }


  /// <summary>
  /// These are the native-facing signatures. The leading IntPtr is a GCHandle value identifying the
  /// user delegate, and Payment.Info parameters cross the boundary as IntPtr. Their numbering
  /// matches the order of the pointers in SwigDirectorConnect.
  /// </summary>
  public delegate void SwigDelegateServicePayment_0(IntPtr cb, string voucherId);

  public delegate void SwigDelegateServicePayment_1(IntPtr cb, string sourceAccessToken);

  public delegate void SwigDelegateServicePayment_2(IntPtr cb, string productId, int timeout);

  public delegate void SwigDelegateServicePayment_3(IntPtr cb, string providerName);

  public delegate void SwigDelegateServicePayment_4(IntPtr cb, int status, string voucherId);

  /// <summary>
  /// Unlike the public ProgressCallback, the Info parameter here is a raw pointer, which the entry
  /// point wraps.
  /// </summary>
  public delegate void SwigDelegateServicePayment_5(IntPtr cb, IntPtr purchaseInProgess);

  public delegate void SwigDelegateServicePayment_6(IntPtr cb, string productId);

  public delegate void SwigDelegateServicePayment_7(IntPtr cb, int status, IntPtr failedPurchase);

  public delegate void SwigDelegateServicePayment_8(IntPtr cb, string voucherId);

  public delegate void SwigDelegateServicePayment_9(IntPtr cb, string code, string voucherId);

  public delegate void SwigDelegateServicePayment_10(IntPtr cb, IntPtr succeededPurchase);

  public delegate void SwigDelegateServicePayment_11(IntPtr cb, int status, string sourceAccessToken);

  public delegate void SwigDelegateServicePayment_12(IntPtr cb, int status, string failedCode);

  public delegate void SwigDelegateServicePayment_13(IntPtr cb, int status, string errorMessage);

  /// <summary>
  /// This class's own native pointer, distinct from the upcast pointer held by the base. Dispose
  /// sets it to IntPtr.Zero.
  /// </summary>
  private IntPtr swigCPtr;
  /// <summary>
  /// These fields hold the registered delegates for the object's lifetime so their function
  /// pointers stay valid. Each field receives its value once, in SwigDirectorConnect.
  /// </summary>
  private SwigDelegateServicePayment_0 swigDelegate0;
  private SwigDelegateServicePayment_1 swigDelegate1;
  private SwigDelegateServicePayment_2 swigDelegate2;
  private SwigDelegateServicePayment_3 swigDelegate3;
  private SwigDelegateServicePayment_4 swigDelegate4;
  private SwigDelegateServicePayment_5 swigDelegate5;
  private SwigDelegateServicePayment_6 swigDelegate6;
  private SwigDelegateServicePayment_7 swigDelegate7;
  private SwigDelegateServicePayment_8 swigDelegate8;
  private SwigDelegateServicePayment_9 swigDelegate9;
  private SwigDelegateServicePayment_10 swigDelegate10;
  private SwigDelegateServicePayment_11 swigDelegate11;
  private SwigDelegateServicePayment_12 swigDelegate12;
  private SwigDelegateServicePayment_13 swigDelegate13;
}

}

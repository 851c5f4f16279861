/*
 * Sends HTTP GET and POST requests to the game server through Unity's WWW and applies the JSON
 * replies to a process-wide registry of server objects, keyed by type name and id. Callers build a
 * request with a Builder, either directly or through the static Send, Post and Get helpers.
 * Builder.Send adds the client API version, may log the request, creates the WWW and runs a
 * coroutine on a hidden persistent GameObject. In a reply, each dictionary carrying an "action"
 * either updates, replaces or deletes registered objects, or, for "ephemeral", is kept in the
 * Response for the caller. Actions queued with AfterDeserialize run after all objects are applied
 * and before the success callback, and SendAndGetLast drops replies older than the newest one
 * already handled for the same url.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using UnityEngine;
using SmallerJSON;

public class NetMsg {
  public delegate void NodeResponseHandler(IDictionary dict);
  public static NodeResponseHandler sResponseEvent;

  /// <summary>
  /// Both success and error callbacks get a Response; on error it wraps only the raw request, with
  /// no parsed data.
  /// </summary>
  public delegate void CallbackDelegate(Response response);
  /// <summary>
  /// Runs once a reply has passed the staleness check, before its JSON is parsed or any object is
  /// updated.
  /// </summary>
  public delegate void EarlyCallbackDelegate();

  /// <summary>
  /// Sent as the client_api parameter on every request made through Builder.Send.
  /// </summary>
  private const int CLIENT_API_VERSION = 13;

  /// <summary>
  /// Holds the finished WWW plus the payloads of any ephemeral dictionaries in the reply; object
  /// updates go to the registry instead, so DeserializeInto and GetObjectByKey only ever see
  /// ephemeral data.
  /// </summary>
  public class Response {
    /// <summary>
    /// Kept so error handlers can read the request's error text or raw body.
    /// </summary>
    public UnityEngine.WWW rawRequest;

    public Response(UnityEngine.WWW request) {
      rawRequest = request;
    }

    public void AddResponseData(IDictionary<string, object> data) {
      responseData.Add(data);
    }

    /// <summary>
    /// Applies every stored payload to the same target in the order they were added, so with two
    /// ephemeral dictionaries the second is deserialized after the first.
    /// </summary>
    public void DeserializeInto(JsonSerializable.ISerializable serializable) {
      for (int i = 0; i < responseData.Count; ++i) {
        var data = responseData[i];
        JsonSerializable.Deserialize(serializable, data);
      }
    }

    /// <summary>
    /// Looks up key in each payload and deserializes only values that are dictionaries; payloads
    /// lacking the key, or holding a non-dictionary value there, are skipped.
    /// </summary>
    public void DeserializeInto(string key, JsonSerializable.ISerializable serializable) {
      for (int i = 0; i < responseData.Count; ++i) {
        var data = responseData[i];

        object value;
        data.TryGetValue(key, out value);

        var sub = value as IDictionary<string, object>;
        if (sub != null) {
          JsonSerializable.Deserialize(serializable, sub);
        }
      }
    }

    /// <summary>
    /// Searches payloads in insertion order and returns the value from the first one that has the
    /// key, or null when none does; a key present with a null value also yields null.
    /// </summary>
    public object GetObjectByKey(string key)
    {
      for (int i = 0; i < responseData.Count; ++i)
      {
        var data = responseData[i];

        object value;
        if (data.TryGetValue(key, out value))
        {
          return value;
        }
      }
      return null;
    }

    private List<IDictionary<string, object>> responseData = new List<IDictionary<string, object>>();
  }

  private readonly WWW _request;
  private readonly EarlyCallbackDelegate earlySuccess;
  private readonly CallbackDelegate SuccessDelegate;
  private readonly CallbackDelegate ErrorDelegate;

  private readonly float startTime;
  /// <summary>
  /// The relative url, without host, used as the key into sCurrentSerialVersion.
  /// </summary>
  private readonly string msgUrl;
  /// <summary>
  /// Zero for ordinary sends, which are never filtered; positive values come from SendAndGetLast.
  /// </summary>
  private int serialCounter;

  private NetMsg(string url, WWW request, CallbackDelegate success, CallbackDelegate error, EarlyCallbackDelegate earlySuccess, int serialCount) {
    SuccessDelegate = success;
    ErrorDelegate = error;
    this.earlySuccess = earlySuccess;
    msgUrl = url;
    serialCounter = serialCount;
    startTime = Time.realtimeSinceStartup;
    _request = request;
  }

  /// <summary>
  /// Empty component whose only job is to host coroutines.
  /// </summary>
  private class NetMsgResponseHandler : MonoBehaviour { }

  private static NetMsgResponseHandler responseHandler = null;  // the MonoBehaviour we will use to start co-routines.
  /// <summary>
  /// Creates the host object on first use and marks it DontDestroyOnLoad, so requests in flight
  /// keep running across scene loads.
  /// </summary>
  private static NetMsgResponseHandler GetResponseHandler() {
    if (responseHandler == null) {
      GameObject go = new GameObject();
      go.name = "NetMsg Response Handler";
      responseHandler = go.AddComponent<NetMsgResponseHandler>();
      UnityEngine.Object.DontDestroyOnLoad(responseHandler.gameObject);
    }
    return responseHandler;
  }

  /// <summary>
  /// GetObjectTypeName supplies the string that server replies use as the key for this type,
  /// linking payload keys to local classes.
  /// </summary>
  public interface IRootObject : JsonSerializable.IDeletable {
    string GetObjectTypeName();
  }

  /// <summary>
  /// Keeps the registry in step with an object's lifetime: AfterLoad records it under its type name
  /// and id, and AfterDelete removes it.
  /// </summary>
  public abstract class RootObject : IRootObject {
    public abstract string GetObjectTypeName();

    public void AfterLoad() {
      NetMsg.OnObjectCreated(this);
    }

    /// <summary>
    /// Overrides need to call the base version, or the object stays in the registry after deletion.
    /// </summary>
    public virtual void AfterDelete() {
      NetMsg.OnObjectDeleted(this);
    }
  }

  /// <summary>
  /// Global source of serial numbers for SendAndGetLast; it starts at 1, so a value of 0 can mean
  /// unserialized.
  /// </summary>
  private static int sSerialCounter = 1;
  /// <summary>
  /// For each relative url, the highest serial whose reply has been processed; SendAndGetLast
  /// resets it to 0 on every call.
  /// </summary>
  private static Dictionary<string, int> sCurrentSerialVersion = new Dictionary<string, int>();

  // this is used because .net www will not serialize null for post
  private static readonly byte[] DUMMY_PAYLOAD = new byte[] { 32 };

  /// <summary>
  /// Name-to-type and type-to-name come from RegisterObjectType; the instance tables by name and id
  /// are filled by replies and by RootObject.AfterLoad.
  /// </summary>
  private static Dictionary<string, Type> sObjectTypesByName = new Dictionary<string, Type>();
  private static Dictionary<Type, string> sObjectNamesByType = new Dictionary<Type, string>();
  private static Dictionary<string, Dictionary<long, object>> sObjectInstancesByName = new Dictionary<string, Dictionary<long, object>>();
  /// <summary>
  /// Holds one instance per registered type, made at registration; NewObject hands it out as the
  /// first object it creates for that type and then removes it.
  /// </summary>
  private static Dictionary<string, object> sPreInitializedObjectInstance = new Dictionary<string, object>();

  /// <summary>
  /// True only between StartedProcessingResponse and FinishedProcessingResponse, that is while a
  /// reply's objects are being deserialized and its queued actions run.
  /// </summary>
  public static bool ProcessingResponse
  {
    get
    {
      return sProcessingResponse;
    }
  }

  private static List<Action<Response>> sAfterDeserializeActions = new List<Action<Response>>();
  private static bool sProcessingResponse = false;

  /// <summary>
  /// Stops all in-flight request coroutines, so their callbacks never fire, and empties the
  /// registry; the next registry access re-registers the types and the next send creates a fresh
  /// host object. Serial counters are left unchanged.
  /// </summary>
  public static void Reset() {
    if (responseHandler != null) {
      responseHandler.StopAllCoroutines();
      UnityEngine.Object.Destroy(responseHandler.gameObject);
      responseHandler = null;
    }
    sObjectInstancesByName.Clear();
    sObjectTypesByName.Clear();
    sObjectNamesByType.Clear();
    sPreInitializedObjectInstance.Clear();
  }

  /// <summary>
  /// Registration runs lazily on the first registry access after startup or Reset, triggered by the
  /// name table being empty.
  /// </summary>
  public static void InitObjectTypesIfRequired()
  {
    if (sObjectTypesByName.Count == 0)
    {
      RegisterObjectType<Account>();
      RegisterObjectType<Character>();
      RegisterObjectType<OwnedCrew>();
      RegisterObjectType<DailyActivity>();
      RegisterObjectType<Dispute>();
      RegisterObjectType<Dispute>();
      RegisterObjectType<Dispute.History>();
      RegisterObjectType<Faction>();
      RegisterObjectType<GameEvent>();
      RegisterObjectType<GameEvent.Phase>();
      RegisterObjectType<ItemArchetypeCache>();
      RegisterObjectType<Mission>();
      RegisterObjectType<Quest>();
      RegisterObjectType<Ship>();
      RegisterObjectType<Shuttle>();
      RegisterObjectType<ShuttleAdventure>();
      RegisterObjectType<ConfigFromServer>();
      RegisterObjectType<Assets.AlvaTra.Scripts.ServerState.Starbase.Starbase>();
      RegisterObjectType<Assets.AlvaTra.Scripts.ServerState.Starbase.StarbaseRoomData>();
      RegisterObjectType<Voyage>();
      RegisterObjectType<VoyageDescription>();
    }
  }

  /// <summary>
  /// Builds one instance to ask for its type name, so every registered type needs a public
  /// parameterless constructor; registering the same name again overwrites the earlier entries.
  /// </summary>
  private static void RegisterObjectType<T>() where T: IRootObject, new()
  {
    IRootObject objectType = new T();
    string objectTypeName = objectType.GetObjectTypeName();
    Type type = typeof(T);
    sObjectTypesByName[objectTypeName] = type;
    sObjectNamesByType[type] = objectTypeName;

    // pre-initialize the object
    sPreInitializedObjectInstance[objectTypeName] = objectType;
  }

  /// <summary>
  /// Reads the public field named id by reflection and converts it to long, so every root type
  /// needs such a field; a second object with the same type and id replaces the first in the table.
  /// </summary>
  public static void OnObjectCreated(IRootObject instance)
  {
    InitObjectTypesIfRequired();

    string objectTypeName = instance.GetObjectTypeName();
    if (!sObjectInstancesByName.ContainsKey(objectTypeName))
    {
      sObjectInstancesByName[objectTypeName] = new Dictionary<long, object>();
    }

    System.Reflection.FieldInfo objectIdField = instance.GetType().GetField("id");
    long objectId = Convert.ToInt64(objectIdField.GetValue(instance));
    sObjectInstancesByName[objectTypeName][objectId] = instance;
  }

  /// <summary>
  /// Removes the entry under the same reflected id; nothing happens if the type has no table or the
  /// id is absent.
  /// </summary>
  public static void OnObjectDeleted(IRootObject instance)
  {
    InitObjectTypesIfRequired();

    string objectTypeName = instance.GetObjectTypeName();
    if (sObjectInstancesByName.ContainsKey(objectTypeName))
    {
      System.Reflection.FieldInfo objectIdField = instance.GetType().GetField("id");
      long objectId = Convert.ToInt64(objectIdField.GetValue(instance));
      sObjectInstancesByName[objectTypeName].Remove(objectId);
    }
  }

  /// <summary>
  /// T must be registered, because the name lookup throws for unknown types; returns null when no
  /// instance with that id exists yet.
  /// </summary>
  public static T GetInstanceById<T>(long id) where T : class, IRootObject
  {
    InitObjectTypesIfRequired();
    string objectTypeName = sObjectNamesByType[typeof(T)];
    Dictionary<long, object> instancesById;
    if (sObjectInstancesByName.TryGetValue(objectTypeName, out instancesById))
    {
      object obj;
      if (instancesById.TryGetValue(id, out obj))
      {
        return (T) obj;
      }
    }
    return null;
  }

  /// <summary>
  /// Prefers the unused pre-initialized instance; once that is consumed, it returns whichever
  /// recorded instance the dictionary enumerates first, which is not a defined order. Throws when
  /// the type has neither.
  /// </summary>
  public static T GetFirstAvailableInstance<T>(string objectTypeName) where T : class, IRootObject
  {
    InitObjectTypesIfRequired();
    if (sPreInitializedObjectInstance.ContainsKey(objectTypeName))
    {
      return (T)sPreInitializedObjectInstance[objectTypeName];
    }
    else if (sObjectInstancesByName.ContainsKey(objectTypeName) && sObjectInstancesByName[objectTypeName].Count > 0)
    {
      var enumerator = sObjectInstancesByName[objectTypeName].Values.GetEnumerator();
      if (!enumerator.MoveNext())
      {
        throw new Exception("Unable to enumerate NetMsg object type: " + objectTypeName);
      }
      return (T) enumerator.Current;
    }
    throw new Exception("Invalid NetMsg object type: " + objectTypeName);
  }

  /// <summary>
  /// The first object created for a type reuses its pre-initialized instance, so an object handed
  /// out earlier by GetFirstAvailableInstance becomes the live registered one; later objects come
  /// from Activator.CreateInstance. Unknown names throw.
  /// </summary>
  private static object NewObject(string objectTypeName)
  {
    InitObjectTypesIfRequired();
    object obj = null;
    if (sPreInitializedObjectInstance.ContainsKey(objectTypeName))
    {
      obj = sPreInitializedObjectInstance[objectTypeName];
      sPreInitializedObjectInstance.Remove(objectTypeName);
    }
    else
    {
      if (!sObjectTypesByName.ContainsKey(objectTypeName))
      {
        throw new Exception("Invalid NetMsg object type: " + objectTypeName);
      }
      obj = Activator.CreateInstance(sObjectTypesByName[objectTypeName]);
    }
    return obj;
  }

  /// <summary>
  /// Queues work to run once every object in the current reply is applied; outside processing, the
  /// action is dropped with an error log.
  /// </summary>
  public static void AfterDeserialize(Action<Response> action)
  {
    if (!sProcessingResponse)
    {
      Debug.LogError("Cannot enqueue action for after deserialize if not deserializing");
      return;
    }

    sAfterDeserializeActions.Add(action);
  }

  /// <summary>
  /// Clears actions left over from a reply whose processing stopped part way.
  /// </summary>
  private void StartedProcessingResponse()
  {
    sProcessingResponse = true;
    sAfterDeserializeActions.Clear();
  }

  /// <summary>
  /// Runs queued actions in order; the loop re-reads Count, so actions queued by another action
  /// also run. The finally block clears the flag and the queue even if an action throws.
  /// </summary>
  private void FinishedProcessingResponse(Response response)
  {
    try
    {
      for (int i = 0; i < sAfterDeserializeActions.Count; ++i)
      {
        sAfterDeserializeActions[i](response);
      }
    }
    finally
    {
      sProcessingResponse = false;
      sAfterDeserializeActions.Clear();
    }
  }

  /// <summary>
  /// Collects url, host, callbacks and parameters; subclasses decide whether parameters go into a
  /// form body or the query string, and how the WWW is built.
  /// </summary>
  public abstract class Builder {
    protected string _host;
    protected EarlyCallbackDelegate _earlySuccess;
    protected CallbackDelegate _success;
    protected CallbackDelegate _error;
    protected int _serialCounter;

    protected Builder(string url) {
      _url = url;
      // The default host comes from config; BaseUrl joins host and relative url with nothing in
      // between, so one of them must supply the separating slash.
      _host = Config.GetString("server");
    }

    public Builder Host(string host) {
      _host = host;
      return this;
    }

    public Builder OnEarlySuccess(EarlyCallbackDelegate earlySuccess) {
      _earlySuccess = earlySuccess;
      return this;
    }

    public Builder OnSuccess(CallbackDelegate success) {
      _success = success;
      return this;
    }

    public Builder OnError(CallbackDelegate error) {
      _error = error;
      return this;
    }

    public Builder UseAuth(bool useAuth) {
      _useAuth = useAuth;
      return this;
    }

    /// <summary>
    /// A nonzero counter needs an entry for this url in sCurrentSerialVersion, which only
    /// SendAndGetLast creates; without it, the staleness check throws when the reply arrives.
    /// </summary>
    public Builder SerialCounter(int serialCounter) {
      _serialCounter = serialCounter;
      return this;
    }

    /// <summary>
    /// Takes alternating keys and values, e.g. ("id", "7", "name", "x") adds id=7 and name=x; an
    /// odd count throws on the missing last value.
    /// </summary>
    public Builder Params(params string[] kvp) {
      if (kvp != null) {
        for (int i = 0; i < kvp.Length; i += 2) {
          Param(kvp[i], kvp[i + 1]);
        }
      }
      return this;
    }

    public Builder Param(string key, int value) { return Param(key, value.ToString()); }
    public Builder Param(string key, long value) { return Param(key, value.ToString()); }
    public abstract Builder Param(string key, string value);

    /// <summary>
    /// Repeats the key with [] once per element, e.g. key ids with values 3 and 5 adds ids[]=3 and
    /// ids[]=5.
    /// </summary>
    public Builder ArrayParam<T>(string key, IList<T> values) {
      var arrayKey = key + "[]";
      for (var i = 0; i < values.Count; i++) {
        Param(arrayKey, values[i].ToString());
      }
      return this;
    }

    /// <summary>
    /// Adds one key[name]=value pair per entry, e.g. key stats with {hp: 10} adds stats[hp]=10.
    /// </summary>
    public Builder DictionaryParam<T>(string key, IDictionary<string, T> values) {
      var arrayKey = key + "[{0}]";
      foreach (var kvp in values) {
        Param(string.Format(arrayKey, kvp.Key), kvp.Value.ToString());
      }
      return this;
    }

    /// <summary>
    /// Ignored by default, so binary data has no effect on GET requests; PostBuilder attaches it to
    /// the form.
    /// </summary>
    public virtual Builder AddBinaryData(string key, byte[] data, string mimeType) {
      return this;
    }

    /// <summary>
    /// When LogPlay is set, appends a description of the request to the file named by LogPlayFile,
    /// opening and closing the file for each request.
    /// </summary>
    private void AddToScript() {
      if (Config.GetBool("LogPlay")) {
        string path = Config.GetString("LogPlayFile");
        using (StreamWriter writer = File.AppendText(path)) {
          LogTo(writer);
        }
      }
    }

    protected bool _useAuth = true;
    protected readonly string _url;

    protected abstract void LogTo(TextWriter writer);
    protected abstract WWW MakeRequest();

    protected string BaseUrl() { return _host + _url; }

    /// <summary>
    /// Order matters here. client_api is added before logging, so it appears in the log. Logging
    /// happens before MakeRequest, so a GET's access_token, which is added there, is never written
    /// to the file. The WWW and coroutine start at once, so callbacks must be attached before Send
    /// is called.
    /// </summary>
    public NetMsg Send() {
      Param("client_api", CLIENT_API_VERSION.ToString());
      AddToScript();
      var result = new NetMsg(_url, MakeRequest(), _success, _error, _earlySuccess, _serialCounter);
      result.StartSend();
      return result;
    }
  }

  private struct UrlBuilder
  {
    private readonly StringBuilder _builder;
    /// <summary>
    /// Because this is a struct, the flag only persists when the UrlBuilder is used through a
    /// mutable field, as GetBuilder does; a copy would prepend '?' again.
    /// </summary>
    private bool _hasParams;

    public UrlBuilder(string url)
    {
      _builder = new StringBuilder(url);
      _hasParams = false;
    }

    public string Build()
    {
      return _builder.ToString();
    }

    public void AddParam(string key, string value)
    {
      _builder.Append(_hasParams ? '&' : '?');
      _builder.Append(key);
      _builder.Append('=');
      _builder.Append(WWW.EscapeURL(value));
      _hasParams = true;
    }
  }

  private class PostBuilder : Builder {
    private readonly WWWForm _form;

    internal PostBuilder(string url) : base(url) {
      _form = new UnityEngine.WWWForm();
    }

    /// <summary>
    /// Form fields go into the request body; repeated keys such as ids[] are added as separate
    /// fields.
    /// </summary>
    public override Builder Param(string key, string value) {
      _form.AddField(key, value);
      return this;
    }

    public override Builder AddBinaryData(string key, byte[] data, string mimeType) {
      _form.AddBinaryData(key, data, null, mimeType);
      return this;
    }

    /// <summary>
    /// Writes the url and the form body on one line; headers, including Authorization, are not
    /// logged.
    /// </summary>
    protected override void LogTo(TextWriter writer) {
      writer.Write(BaseUrl());
      writer.WriteLine(Encoding.UTF8.GetString(_form.data));
    }

    /// <summary>
    /// Starts from the form's own headers, asks for JSON, and adds an Authorization header
    /// generated from the current access token when auth is on.
    /// </summary>
    protected override UnityEngine.WWW MakeRequest() {
      var headers = _form.headers;
      headers.Add("Accept", "application/json");
      if (_useAuth) {
        headers.Add("Authorization", TalreRia.OAuth2Client.GenerateAuthorizationHeader(TalreRia.AccessToken.TokenInstance.Token));
      }
      byte[] data = _form.data;
      if (data == null || data.Length == 0) {
        data = DUMMY_PAYLOAD;
      }
      return new UnityEngine.WWW(BaseUrl(), data, headers);
    }
  }

  private class GetBuilder : Builder {
    private UrlBuilder _builder;

    internal GetBuilder(string url) : base(url) {
      // Starts with an empty query, so FullUrl is BaseUrl followed by "?k=v&..." or just BaseUrl
      // when there are no parameters.
      _builder = new UrlBuilder(string.Empty);
    }

    private string FullUrl() {
      return BaseUrl() + _builder.Build();
    }

    public override Builder Param(string key, string value) {
      _builder.AddParam(key, value);
      return this;
    }

    protected override void LogTo(TextWriter writer) {
      writer.WriteLine(FullUrl());
    }

    /// <summary>
    /// A GET carries the token as the access_token query parameter rather than in a header.
    /// </summary>
    protected override UnityEngine.WWW MakeRequest() {
      if (_useAuth) {
        _builder.AddParam("access_token", TalreRia.AccessToken.TokenInstance.Token);
      }
      return new UnityEngine.WWW(FullUrl());
    }
  }

  private static Builder MakeBuilder(string url, bool post) {
    Builder result;
    if (post) {
      result = new PostBuilder(url);
    } else {
      result = new GetBuilder(url);
    }
    return result;
  }

  /*
   * You should call the simplest function that you can given your usage.
   * The Builder version will get uglier as more features are added
   */

  public static void Send(string url, bool isPost,
                          CallbackDelegate success, CallbackDelegate error, params string[] kvp) {
    MakeBuilder(url, isPost).OnSuccess(success).OnError(error).Params(kvp).Send();
  }

  // a POST; an error goes to onError, else to the standard error panel, unless skipErrors
  public static void Send(string url, CallbackDelegate onComplete = null, CallbackDelegate onError = null,
                          bool skipErrors = false, params string[] args) {
    // With skipErrors no error callback is passed, so SendMessage ignores failures entirely.
    CallbackDelegate error = skipErrors ? null : (onError ?? new CallbackDelegate(ErrorPanel.DoStandardError));
    MakeBuilder(url, true).OnSuccess(onComplete).OnError(error).Params(args).Send();
  }

  /// <summary>
  /// Each call gets a new serial and resets the url's record to 0, so only replies newer than any
  /// already handled are applied. For example, with calls numbered 5 and then 6, if 6 answers first
  /// the record becomes 6 and the later reply 5 is dropped with no callbacks; if 5 answers first,
  /// both are applied in turn.
  /// </summary>
  public static void SendAndGetLast(string url, bool isPost,
                                    CallbackDelegate success, CallbackDelegate error, params string[] kvp) {
    int counter = sSerialCounter++;
    sCurrentSerialVersion[url] = 0;
    MakeBuilder(url, isPost).OnSuccess(success).OnError(error).Params(kvp).SerialCounter(counter).Send();
  }

  public static void GetWithoutAuth(string url, CallbackDelegate success,
                                    CallbackDelegate error, params string[] kvp) {
    // Same as Get, but without the access_token parameter.
    new GetBuilder(url).UseAuth(false).OnSuccess(success).OnError(error).Params(kvp).Send();
  }

  public static void Post(string url, CallbackDelegate success,
                          CallbackDelegate error, params string[] kvp) {
    Send(url, true, success, error, kvp);
  }

  public static void Get(string url, CallbackDelegate success,
                         CallbackDelegate error, params string[] kvp) {
    Send(url, false, success, error, kvp);
  }

  /// <summary>
  /// Returns an unsent builder; nothing happens until the caller calls Send on it.
  /// </summary>
  public static Builder Post(string url) {
    return new PostBuilder(url);
  }

  public static Builder Get(string url) {
    return new GetBuilder(url);
  }

  /// <summary>
  /// Produces a flat key/value array for Params, e.g. key ids with values {3, 5} gives {"ids[]",
  /// "3", "ids[]", "5"}.
  /// </summary>
  public static string[] ArrayParam<T>(string key, T[] values) {
    string arrayKey = key + "[]";
    string[] result = new string[values.Length * 2];
    for (int i = 0; i < values.Length; ++i) {
      result[i * 2] = arrayKey;
      result[i * 2 + 1] = values[i].ToString();
    }
    return result;
  }

  private void StartSend() {
    GetResponseHandler().StartCoroutine(SendMessage());
  }

  /// <summary>
  /// Waits for the WWW to finish, then sends failure to ErrorDelegate. Success goes through the
  /// staleness check, JSON parsing, registry updates, queued actions and finally SuccessDelegate,
  /// in that order.
  /// </summary>
  private IEnumerator SendMessage() {
    if (Utility.LoadProfile.isOn) {
      Utility.LoadProfile.instance.RecordStart(_request.url);
    }
    yield return _request;
    // Any non-empty error string counts as failure; error replies skip the serial check and their
    // body is not parsed.
    if (!string.IsNullOrEmpty(_request.error)) {
      if (ErrorDelegate != null) {
        ErrorDelegate(new Response(_request));
      }
    }
    else {
      if (Utility.LoadProfile.isOn) {
        Utility.LoadProfile.instance.RecordMiddle(_request.url);
      }
      if (Utility.LoadProfile.isOn) {
        Utility.LoadProfile.instance.RecordBytes(_request.url, _request.bytesDownloaded);
      }
      // Filter out responses that are now old
      if (serialCounter == 0 || serialCounter > sCurrentSerialVersion[msgUrl]) {
        float responseTime = Time.realtimeSinceStartup - startTime;
        // Recording the serial makes older replies for this url fail the check above. That check
        // only indexes sCurrentSerialVersion for positive serials, so ordinary sends need no
        // entry, and a stale reply gets no callback at all.
        if (serialCounter > 0) {
          sCurrentSerialVersion[msgUrl] = serialCounter;
        }
        string xRuntime;
        _request.responseHeaders.TryGetValue("X-Runtime", out xRuntime);
        if (earlySuccess != null)
        {
          earlySuccess();
        }
        if (UnityEngine.Application.isEditor) {
          string responseText = _request.text;
          // useful for debugging
        }
        byte[] bytes = _request.bytes;
        // The top-level value is handled when it is an object or an array of objects; anything
        // else leaves the Response empty and still reaches SuccessDelegate.
        var rawResponse = Json.Deserialize(bytes);
        Response response = new Response(_request);
        
        // The flag is set before objects are applied, so code run during deserialization may call
        // AfterDeserialize.
        StartedProcessingResponse();

        var dict = rawResponse as IDictionary<string, object>;
        if (dict != null) {
          ProcessResponse(dict, response);
        }
        else {
          var list = rawResponse as List<object>;
          if (list != null) {
            ProcessListResponse(list, response);
          }
        }

        FinishedProcessingResponse(response); 
        if (SuccessDelegate != null)
        {
          SuccessDelegate(response);
        }
      }
    }

    if (Utility.LoadProfile.isOn) {
      Utility.LoadProfile.instance.RecordEnd(_request.url);
    }
  }

  /// <summary>
  /// Skips non-dictionary elements; each dictionary is handled independently and in order.
  /// </summary>
  public static void ProcessListResponse(List<object> list, Response response) {
    for (int i = 0; i < list.Count; ++i) {
      var dict = list[i] as IDictionary<string, object>;
      if (dict != null) {
        ProcessResponse(dict, response);
      }
    }
  }

  /// <summary>
  /// Ignores dictionaries without an action key. For the other actions, every key except action
  /// names an object type and its value is that object's data, which must carry an id; a
  /// non-dictionary value is wrapped as {key: value}. Unrecognized actions change nothing.
  /// </summary>
  public static void ProcessResponse(IDictionary<string, object> dict, Response response) {
    object action;
    if (dict.TryGetValue("action", out action)) {
      var theConst = action as string;
      if (theConst == "ephemeral")
      {
        // The dictionary is copied before action is removed, so the parsed reply itself is left
        // untouched.
        var subset = new Dictionary<string, object>(dict);
        subset.Remove("action");
        response.AddResponseData(subset);
      }
      else
      {
        foreach (var kvp in dict)
        {
          if (kvp.Key == "action")
          {
            continue;
          }

          var data = kvp.Value as IDictionary<string, object>;
          if (data == null)
          {
            data = new Dictionary<string, object> { { kvp.Key, kvp.Value } };
          }

          // update deserializes with ListMode.kMerge and replace with kReplace; both create the
          // object if it is not yet known locally.
          if (theConst == "update" || theConst == "replace")
          {
            var objectId = Convert.ToInt64(data["id"]);
            var mode = JsonSerializable.ListMode.kMerge;
            if (theConst == "replace")
            {
              mode = JsonSerializable.ListMode.kReplace;
            }
            UpdateObject(kvp.Key, (int)objectId, data, mode);
          }
          else if (theConst == "delete")
          {
            var objectId = (long)data["id"];
            DeleteChildMostObject(kvp.Key, (int)objectId, data);
          }
        }
      }
    }
  }

  /// <summary>
  /// Finds the object by type and id, or creates and records it before deserializing, so the data
  /// lands on the same instance that later lookups return.
  /// </summary>
  public static void UpdateObject(string objectTypeName, long objectId, IDictionary<string, object> data, JsonSerializable.ListMode mode)
  {
    if (!sObjectInstancesByName.ContainsKey(objectTypeName))
    {
      sObjectInstancesByName[objectTypeName] = new Dictionary<long, object>();
    }

    object obj = null;
    if (sObjectInstancesByName[objectTypeName].ContainsKey(objectId))
    {
      obj = sObjectInstancesByName[objectTypeName][objectId];
    }
    else
    {
      // create a new one as it's not yet known locally
      obj = NewObject(objectTypeName);
      sObjectInstancesByName[objectTypeName][objectId] = obj;
    }
    JsonSerializable.Deserialize(obj as JsonSerializable.ISerializable, data, mode);
  }

  /// <summary>
  /// Throws when no instance of the type has ever been recorded, since the table is created lazily.
  /// </summary>
  public static Dictionary<long, object> GetObjectInstancesOfType(string objectTypeName)
  {
    return sObjectInstancesByName[objectTypeName];
  }

  /// <summary>
  /// Deletes only what the data describes: an entry holding just id means the whole object, and
  /// anything more goes to JsonSerializable.Delete to remove nested entries. Unknown objects are
  /// logged and skipped.
  /// </summary>
  private static void DeleteChildMostObject(string objectTypeName, long objectId, IDictionary<string, object> data)
  {
    object obj = null;
    Dictionary<long, object> instancesById;
    if (sObjectInstancesByName.TryGetValue(objectTypeName, out instancesById))
    {
      instancesById.TryGetValue(objectId, out obj);
    }
    if (obj == null)
    {
      UnityEngine.Debug.LogWarning(string.Format("Unable to find {0} with id {1}", objectTypeName, objectId));
      return;
    }
    if (data.Count == 1 && data.ContainsKey("id"))
    {
      // We delete the child most entry. So if we ask to delete {Quests [{id: 3}]}, we would delete the element or
      // the array. If we ask to delete {Quest.Quest_Mission [{fk_mission_id: 2}]}, we would delete the
      // element in the array and not just what it points to
      var deletable = obj as JsonSerializable.IDeletable;
      if (deletable != null)
      {
        // For a RootObject this reaches OnObjectDeleted and removes the object from the registry.
        deletable.AfterDelete();
      }
    }
    else
    {
      JsonSerializable.Delete(obj as JsonSerializable.ISerializable, data);
    }
  }
}

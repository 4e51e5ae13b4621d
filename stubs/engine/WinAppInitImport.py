"""Stand-in for the Python sync engine (module WinAppInitImport) that RalleLin (003) imports through
pythonnet: a plain, whole engine in the Python standard library only. As the sign-in service, any account
signs in with a non-empty password (the first one used is kept); accounts of a domain in
BELRATEC_SSO_DOMAINS, or with the setting useSSO=True, sign in by single sign-on. As the server, it keeps
each account's files in <app data>/BelraTec/<email>/ServerFiles (BELRATEC_OFFLINE=1 plays a lost
connection); a sync thread makes them match the sync folder (a full pass, then what the helper 004 records
in SyncFolderTransactions.txt) and reports through the status callback. State in <app data>/BelraTec/
SyncEngine.json, locks in <app data>/BelraTec/<email>/LockedFiles.json. Each function returns a JSON object
string, "status": "success" or a failure with code and description. URLs point at BELRATEC_SERVER_URL.
"""
import filecmp, hashlib, json, os, secrets, shutil, threading, time, zlib
import xml.etree.ElementTree as ET
from urllib.parse import quote
from xml.sax.saxutils import quoteattr

# Status codes, in the order of 003's PyStatusUpdateType
(kSyncStart, kSyncEnd, kSyncError, kSyncAction, kSyncProgress, kSyncFileTransferProgress, kSyncQuotaUpdate,
 kSyncLastSyncedTime, kSyncLastUpdatedFile, kSyncActionComplete, kSyncConflictReport,
 kSyncInternetConnectionStatus, kSyncPointLocalFolderStatus, kSyncRealSyncEnd, kReleasePrivateMemory,
 kSyncLoggedOutError, kLocalEventMerged) = range(17)

MY_BOX_FILES = "My Box Files"
DEFAULT_SYNC_FOLDER = "Default Sync Folder"     # where 003 puts the files of the sync folder's top level
DEFAULT_SETTINGS = {"automaticSync": "True", "uploadSpeedMax": "0", "downloadSpeedMax": "0", "loggingLevel": "20",
                    "uploadSpeed": "100", "downloadSpeed": "100", "useSSO": "False", "useSSL": "True"}
QUOTA, MAX_UPLOAD_SIZE = 10 * 1024 ** 3, 5 * 1024 ** 3
MEMORY_LIMIT = 300 * 1024 ** 2   # working set above which the UI is asked to page memory out
NOT_LOGGED_IN = ("not_logged_in", "No user is logged in.")

_cb = {}                 # callbacks handed in by Set<Name>Callback, by <Name>
_cfg = {}                # paths and names worked out in Initialize
_state = {"users": {}, "current": "", "last": "", "links": {}}
_lock = threading.RLock()
_sync = None             # the sync thread
_pending_sso = set()     # accounts told need_ticket in this run


# region helpers
def _ok(**values):
    return json.dumps(dict(status="success", **values))

def _fail(code, description, status="failure", **values):
    return json.dumps(dict(status=status, code=code, description=description, details="", **values))

def _call(name, *args):
    cb = _cb.get(name)
    try:
        return None if cb is None else cb(*args)
    except Exception as e:   # a failing callback does not stop the engine
        if name != "Log":
            _log(40, "callback %s failed: %s" % (name, e))

def _log(level, msg):
    _call("Log", level, "WinAppInitImport: " + msg)

def _status(code, values=None, description="", short=""):
    _call("StatusUpdate", code, json.dumps(values or {}), description, short)

def _env(name, default=""):
    return os.environ.get(name, default)

def _server():
    return _env("BELRATEC_SERVER_URL", "http://localhost:8123").rstrip("/")

def _human(n):
    unit = next(u for u in range(4) if n < 1024 ** (u + 1) or u == 3)
    return ("%.1f %s" if unit else "%d %s") % (n / 1024.0 ** unit, ("bytes", "KB", "MB", "GB")[unit])

def _real(path):
    """The existing path that is `path` but for letter case (003 lower-cases the folders it is given)."""
    head, tail = os.path.split(path.rstrip(os.sep))
    if not tail or os.path.exists(path):
        return path
    head = _real(head)
    names = os.listdir(head) if os.path.isdir(head) else []
    return os.path.join(head, next((n for n in names if n.lower() == tail.lower()), tail))

def _read_json(path, default):
    try:
        with open(path) as f:
            return json.load(f)
    except (OSError, ValueError):
        return default

def _write_json(path, data):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path + ".tmp", "w") as f:
        json.dump(data, f, indent=1)
    os.replace(path + ".tmp", path)

def _save():
    with _lock:
        _write_json(_cfg["db"], _state)

def _user():
    """(email, record) of the signed-in account, or (None, None)."""
    with _lock:
        email = _state["current"]
        return (email, _state["users"][email]) if email in _state["users"] else (None, None)

def _user_folder(email, *names):
    return os.path.join(_cfg["app_folder"], email, *names)

def _sync_folder(u):
    return os.path.join(u["root"], MY_BOX_FILES + u["suffix"])

def _settings(u):
    return dict(DEFAULT_SETTINGS, **u.get("settings", {}))

def _rel(root, path):
    """The path below the sync folder starting with the separator (005's GetRelativePath), None outside."""
    root, path = root.rstrip(os.sep), _real(path).rstrip(os.sep)
    return path[len(root):] if (path + os.sep).lower().startswith(root.lower() + os.sep) else None

def _write_userinfo(email, u):
    """The last-logged-in-user file that 003, 004 and 005 read."""
    os.makedirs(_cfg["app_folder"], exist_ok=True)
    with open(os.path.join(_cfg["app_folder"], _cfg["userinfo"]), "w", encoding="utf-8") as f:
        f.write('<?xml version="1.0" encoding="utf-8"?>\n<UserInfo>\n  <Account Email=%s />\n  <Settings '
                'RootSyncFolderLocation=%s UserInfoSuffix=%s />\n</UserInfo>\n'
                % (quoteattr(email), quoteattr(u["root"]), quoteattr(u["suffix"])))
# endregion


# region start-up, callbacks, configuration
def Initialize(app_name, os_specifics_cb, log_cb, reset_on_first_sync, root_ca):
    global _state
    StopSync(1)      # of an earlier start in this process
    _cb["OSSpecifics"], _cb["Log"] = os_specifics_cb, log_cb
    home = _call("OSSpecifics", "sync_app_home_path") or os.path.dirname(os.path.abspath(__file__))
    appdata = _call("OSSpecifics", "appdata_folder_path")
    if not appdata:
        return _fail("no_appdata", "The application data folder is not known.")
    config = {}
    try:
        for add in ET.parse(os.path.join(home, "RalleLin.exe.config")).getroot().iter("add"):
            config[add.get("key")] = add.get("value")
    except (OSError, ET.ParseError) as e:
        _log(30, "config not read: %s" % e)
    if config.get("enable_unicode_name_in_path") == "true":
        appdata = os.path.join(appdata, config.get("unicode_folder_name", ""))
    app_folder = os.path.join(appdata, config.get("AppDataBelraTecFolderName", "BelraTec"))
    _cfg.update(app_name=app_name, app_folder=app_folder, userinfo=config.get("UserInfoFileName", "UserInfo.xml"),
                db=os.path.join(app_folder, "SyncEngine.json"), reset=bool(reset_on_first_sync),
                default_location=_call("OSSpecifics", "default_sync_folder_location") or os.path.expanduser("~"))
    with _lock:
        _state = _read_json(_cfg["db"], {})
        for key, value in (("users", {}), ("links", {}), ("current", ""), ("last", "")):
            _state.setdefault(key, value)
    _log(20, "initialized %s in %s (%d characters of root certificates, reset on first sync: %s)"
         % (app_name, app_folder, len(root_ca or ""), _cfg["reset"]))
    return _ok()

for _name in ("StatusUpdate", "LockFile", "UnlockFile", "UserLogin", "UserLogout", "IsItemSystem", "IsItemHidden",
              "IsItemLocked", "DeleteItem", "MigrateSpecificUserWithNewAuthToken", "DeskTopFolderDirectory",
              "TwoWayMergeWarning", "FolderForRootFolderFiles", "EncryptAuthToken", "DecryptAuthToken",
              "GetProxySettings", "SetFileOSSpecificFileAttribute", "GetProcessMemoryUsage", "MachineUniqueIdentifier"):
    globals()["Set%sCallback" % _name] = lambda cb, name=_name: _cb.__setitem__(name, cb) or _ok()

def GetAppConfigData():
    s = _server()
    return _ok(app_name=_cfg["app_name"], sync_db_file_path=_cfg["db"], default_sync_folder_name=MY_BOX_FILES,
               last_logged_user_info_filename=_cfg["userinfo"], box_register_url=s + "/signup",
               box_upgrade_url=s + "/upgrade", box_allfiles_url=s + "/files", box_login_url=s + "/login",
               box_login_ex_url=s + "/login?auth_token=", box_report_error_url=_env("BELRATEC_REPORT_URL", s + "/report"),
               rallelin_release_notes_url=s + "/release-notes", rallelin_download_url=s + "/download")

def GetAppsMeVersions():
    """The version the update server wants this client to have, and where its installer is."""
    version, installer = _env("BELRATEC_UPDATE_VERSION", _state.get("update_version", "")), _env("BELRATEC_UPDATE_FILE")
    if not version:
        return _fail("no_version", "No version of the application is published for this client.")
    if not os.path.isfile(installer):
        return _ok(version=version, download_url="%s/download/%s" % (_server(), version), checksum="")
    with open(installer, "rb") as f:
        return _ok(version=version, download_url="file://" + installer, checksum=hashlib.sha256(f.read()).hexdigest())

def Shutdown():
    StopSync(1)
    if _cfg:
        _save()
    _log(20, "shut down")
    return _ok()
# endregion


# region accounts
def _new_user(email):
    """A new account; where its default folder is another account's sync folder, one of its own: "My Box Files (2)"."""
    u = {"user_id": zlib.crc32(email.encode()) & 0x7fffffff, "root": _cfg["default_location"], "suffix": "",
         "settings": {}, "quota": QUOTA, "max_upload_size": MAX_UPLOAD_SIZE, "offset": 0}
    taken = [_sync_folder(other) for other in _state["users"].values()]
    while _sync_folder(u) in taken:
        u["suffix"] = " (%d)" % (int(u["suffix"].strip(" ()") or 1) + 1)
    return u

def _password_hash(email, password):
    return hashlib.sha256((email + "\0" + password).encode()).hexdigest()

def Login(login, password, ticket):
    email = (login or "").strip().lower()
    with _lock:
        u = _state["users"].get(email)
    if not email and not password and not ticket:       # auto-login of the stored session
        email, u = _user()
        stored = u.get("token", "") if u else ""
        token = (_call("DecryptAuthToken", email, stored) if "DecryptAuthToken" in _cb else stored) if stored else ""
        return _signed_in(email, u, token) if token else _fail("need_login", "Please log in.", login=_state["last"])
    if not email:
        return _fail("need_login_and_password", "Please enter your e-mail address and password.", login="")
    if _env("BELRATEC_OFFLINE") == "1":
        return _fail("no_network", "The server cannot be reached.", login=email)
    domains = [d.strip().lower() for d in _env("BELRATEC_SSO_DOMAINS").split(",") if d.strip()]
    if email.rsplit("@", 1)[-1] in domains or _settings(u or {})["useSSO"].lower() == "true":
        if ticket and email in _pending_sso:
            _pending_sso.discard(email)
            return _signed_in(email, u or _new_user(email), secrets.token_hex(16))
        _pending_sso.add(email)
        s = _server()
        return _fail("need_ticket", "Single sign-on is required for this account.", login=email,
                     sso_urls={"ssoUrl": "%s/sso/login?login=%s" % (s, quote(email)),
                               "errorRedirectUrl": s + "/sso/error", "loggedInRedirectUrl": s + "/sso/loggedin"})
    if not password:
        return _fail("need_login_and_password", "Please enter your e-mail address and password.", login=email)
    if u and u.get("password") and u["password"] != _password_hash(email, password):
        return _fail("invalid_login", "The e-mail address or password is incorrect.", login=email)
    u = u or _new_user(email)
    u["password"] = _password_hash(email, password)
    return _signed_in(email, u, secrets.token_hex(16))

def _signed_in(email, u, token):
    with _lock:
        u["token"] = (_call("EncryptAuthToken", email, token) if "EncryptAuthToken" in _cb else token)
        u["device"] = _call("MachineUniqueIdentifier") or u.get("device", "")
        _state["users"][email], _state["current"], _state["last"] = u, email, email
        for folder in (_sync_folder(u), _user_folder(email, "ServerFiles"), _user_folder(email, "LocalTrash")):
            os.makedirs(folder, exist_ok=True)
        _write_userinfo(email, u)
        _save()
    _log(20, "%s signed in" % email)
    if os.path.isfile(_user_folder(email, _cfg["userinfo"])):   # the account's data of an older version
        _call("MigrateSpecificUserWithNewAuthToken", email, token)
    _call("UserLogin", email, u["user_id"], token)
    for rel in _read_json(_user_folder(email, "LockedFiles.json"), {}):
        _call("LockFile", _sync_folder(u) + rel, u["user_id"], rel, u["user_id"], u["user_id"])
    if _settings(u)["automaticSync"].lower() == "true":
        _start_sync()
    return _ok(login=email, user_id=u["user_id"])

def SetLegacyUser(login, token, root_path, settings):
    """Takes over an account as an older version left it (its sync folder, session and settings);
    settings the engine already has for it are kept."""
    email, root_path = login.strip().lower(), root_path.rstrip(os.sep)
    with _lock:
        u = _state["users"].setdefault(email, _new_user(email))
        name = os.path.basename(root_path)
        u["root"], u["suffix"] = os.path.dirname(root_path), name[len(MY_BOX_FILES):] if name.startswith(MY_BOX_FILES) else ""
        if token:
            u["token"], _state["current"] = (_call("EncryptAuthToken", email, token) if "EncryptAuthToken" in _cb else token), email
        for key, value in dict(settings).items():
            u["settings"].setdefault(str(key), str(value))
        _state["last"] = email
        _save()
    return _ok(login=email)

def Logout():
    email, u = _user()
    if not u:
        return _fail(*NOT_LOGGED_IN)
    StopSync(1)
    with _lock:
        u.pop("token", None)
        _state["current"] = ""
        _save()
    _call("UserLogout", email, u["user_id"], "")
    return _ok(login=email)

def GetUserConfigData():
    email, u = _user()
    if not u:
        return _fail(*NOT_LOGGED_IN)
    return _ok(root_sync_folder_path=_sync_folder(u), local_trash=_user_folder(email, "LocalTrash"),
               user_data_reg_path="Software\\BelraTec\\UserData(%s)" % email,
               locked_files_cache_path=_user_folder(email, "LockedFiles.json"), user_max_upload_size=int(u["max_upload_size"]))

def GetCurrentSyncSettings():
    email, u = _user()
    return _ok(settings=_settings(u)) if u else _fail(*NOT_LOGGED_IN)

def SetCurrentSyncSettings(settings):
    email, u = _user()
    if not u:
        return _fail(*NOT_LOGGED_IN)
    with _lock:
        u["settings"].update({str(k): str(v) for k, v in dict(settings).items()})
        _save()
    return _ok(settings=_settings(u))

def GetCurrentUserServiceSetting(name):
    email, u = _user()
    if not u or name not in ("user_id", "quota", "max_upload_size", "device"):
        return _fail("unknown_setting", "No service setting %s." % name)
    return _ok(value=str(u.get(name, "")))

def GetCurrentUserRootSyncFolderPath():
    email, u = _user()
    return _ok(root_folder_path=_sync_folder(u)) if u else _fail(*NOT_LOGGED_IN)
# endregion


# region sync
class SyncThread(threading.Thread):
    """A full pass, then, while automaticSync is on, a pass whenever the helper records changes."""
    def __init__(self):
        threading.Thread.__init__(self, name="BelraTecSync", daemon=True)
        self.stop, self.wake = threading.Event(), threading.Event()
        self.full, self.force_up, self.force_down = True, _cfg.pop("reset", False), False
        self.connected, self.found, self.refused = None, None, set()

    def run(self):
        _status(kSyncStart, {}, "Syncing...")
        try:
            while not self.stop.is_set():
                passed = self.sync_pass()
                if passed is False:
                    return
                while passed and not (self.stop.is_set() or self.wake.is_set() or self.force_up or self.force_down
                                      or self.new_transactions()):
                    if _settings(_user()[1] or {})["automaticSync"].lower() != "true":
                        self.stop.set()
                    self.stop.wait(2)
                if passed is None:      # offline or no sync folder: the sync goes on when they are back
                    self.stop.wait(2)
                self.wake.clear()
        except Exception as e:
            _log(40, "sync failed: %r" % e)
            return _status(kSyncError, {}, "Sync error: %s" % e, "Sync error")
        _status(kSyncEnd, {}, "Sync complete")

    def new_transactions(self):
        email, u = _user()
        path = _user_folder(email or "", "SyncFolderTransactions.txt")
        return bool(u) and os.path.isfile(path) and os.path.getsize(path) != u["offset"]

    def read_transactions(self, email, u, root):
        """The sync-folder-relative paths in the helper's records since the last pass."""
        path, rels = _user_folder(email, "SyncFolderTransactions.txt"), []
        if not os.path.isfile(path):
            return rels
        with open(path, "rb") as f:
            start = u["offset"] if u["offset"] <= os.path.getsize(path) else 0
            f.seek(start)
            data = f.read()
        u["offset"] = start + data.rfind(b"\n") + 1
        for line in data[:data.rfind(b"\n") + 1].decode("utf-8", "replace").splitlines():
            parts = line.split("////")      # Created////"path"////""////1
            for p in parts[1:3] if len(parts) == 4 else ():
                rel = _rel(root, p.strip().strip('"')) if p.strip().strip('"') else None
                if rel is not None and rel.lstrip(os.sep) in rels:
                    _status(kLocalEventMerged, {"path": rel}, "Changes merged: " + rel)
                elif rel is not None:
                    rels.append(rel.lstrip(os.sep))
        return rels

    def sync_pass(self):
        email, u = _user()
        with _lock:     # the server ends a session by taking it out of the state file
            disk = _read_json(_cfg["db"], {})
        if not u or disk.get("current") != email or disk["users"].get(email, {}).get("token") != u.get("token"):
            _status(kSyncLoggedOutError, {}, "You have been logged out. Please log in again.")
            if u:
                with _lock:
                    u.pop("token", None)
                    _state["current"] = ""
                    _save()
                _call("UserLogout", email, u["user_id"], "")
            return False
        root, store = _sync_folder(u), _user_folder(email, "ServerFiles")
        connected = _env("BELRATEC_OFFLINE") != "1"
        if connected != self.connected:
            self.connected = connected
            _log(10, "proxy for %s: %s" % (_server(), _call("GetProxySettings", _server())))
            _status(kSyncInternetConnectionStatus, {"connected": str(connected).lower()},
                    "Connected" if connected else "No connection to the server: sync is stopped.", "Offline")
        if not connected:
            return None
        found = os.path.isdir(root)
        if found != self.found:
            self.found = found
            _status(kSyncPointLocalFolderStatus, {"found": str(found).lower()}, ("The %s folder is there: %s" if found else
                    "The %s folder is missing: %s") % (MY_BOX_FILES, root), "%s folder missing" % MY_BOX_FILES)
        if not found:
            return None
        self.root_level_files(root)
        jobs, force = [], self.force_up
        recorded = self.read_transactions(email, u, root)     # a full pass covers them too
        for rel in [""] if self.full or force else recorded:
            self.plan(root, store, rel, jobs)
        for dirpath, dirs, files in os.walk(store) if self.force_down else ():
            jobs += [("Downloading", os.path.relpath(os.path.join(dirpath, n), store)) for n in files]
        self.full = self.force_up = self.force_down = False
        self.run_jobs(u, root, store, jobs, force)
        _save()
        return True

    def skipped(self, path):
        return bool(_call("IsItemHidden", path) or _call("IsItemSystem", path))

    def plan(self, root, store, rel, jobs):
        """The jobs that make the store hold what the sync folder holds at rel."""
        local, remote = os.path.join(root, rel), os.path.join(store, rel)
        if os.path.isdir(local):
            for dirpath, dirs, files in os.walk(local):
                dirs[:] = [d for d in dirs if not self.skipped(os.path.join(dirpath, d))]
                jobs += [("Uploading", os.path.relpath(os.path.join(dirpath, n), root))
                         for n in files if not self.skipped(os.path.join(dirpath, n))]
            for dirpath, dirs, files in os.walk(remote):
                gone = [os.path.relpath(os.path.join(dirpath, n), store) for n in dirs + files]
                jobs += [("Deleting", r) for r in gone if not os.path.exists(_real(os.path.join(root, r)))]
        elif os.path.isfile(local) and not self.skipped(local):
            jobs.append(("Uploading", rel))
        elif os.path.exists(remote):
            jobs.append(("Deleting", rel))

    def run_jobs(self, u, root, store, jobs, force):
        failed, conflicts, jobs = {"Uploading": 0, "Deleting": 0, "Downloading": 0}, [], list(dict.fromkeys(jobs))
        for i, (verb, rel) in enumerate(jobs):
            if self.stop.is_set():
                break
            local, remote, action = os.path.join(root, rel), os.path.join(store, rel), "%s %s" % (verb, os.path.basename(rel))
            progress = {"progress": "%.2f" % (100.0 * (i + 1) / len(jobs))}
            try:
                if self.run_job(u, verb, local, remote, store, force, conflicts):
                    progress["lastSyncAction"] = action
                    _status(kSyncActionComplete, {"srcItemPath": rel, "dstItemPath": ""})
                    if os.path.isfile(local):
                        _status(kSyncLastUpdatedFile, {"path": local})
            except OSError as e:
                failed[verb] += 1
                _log(40, "%s failed: %s" % (action, e))
            _status(kSyncProgress, progress)
        if conflicts:
            rows = "".join("<tr><td>%s</td><td>%s</td></tr>" % (r, c) for r, c, kept in conflicts)
            _status(kSyncConflictReport, {"html": "<html><body><p>Not synced: items whose name on the server differs only "
                                          "in letter case. Synced: items changed here and on the server; the server's copy "
                                          "is kept under a new name.</p><table><tr><th>Item</th><th>On the server</th></tr>"
                                          "%s</table></body></html>" % rows})
        used = _tree_size(store)
        _status(kSyncQuotaUpdate, {}, "%s of %s used" % (_human(used), _human(int(u["quota"]))))
        _status(kSyncLastSyncedTime, {"time": "%.3f" % time.time()})
        _status(kSyncRealSyncEnd, {"Upload Failures": str(failed["Uploading"] + failed["Deleting"] +
                                                          sum(not kept for r, c, kept in conflicts)),
                                   "Download Failures": str(failed["Downloading"])})
        u["synced_at"] = time.time()
        if (_call("GetProcessMemoryUsage") or 0) > MEMORY_LIMIT:
            _status(kReleasePrivateMemory)

    def run_job(self, u, verb, local, remote, store, force, conflicts):
        """Does one job; False when there was nothing to do, or it waits for a later pass."""
        name, there = os.path.basename(local), os.path.dirname(remote)
        if verb == "Uploading":
            if _call("IsItemLocked", local) or not os.path.isfile(local):
                return False     # open for writing elsewhere, or gone
            size = os.path.getsize(local)
            clash = [n for n in (os.listdir(there) if os.path.isdir(there) else ()) if n != name and n.lower() == name.lower()]
            if clash:
                return conflicts.append((os.path.relpath(remote, store), clash[0], False))
            same = os.path.isfile(remote) and filecmp.cmp(local, remote, shallow=False)
            if same and not force:
                return False
            if not same and os.path.isfile(remote) and min(map(os.path.getmtime, (local, remote))) > u.get("synced_at", time.time()):
                # changed here and on the server since the last pass: the server's copy stays, under a new name
                stem, ext = os.path.splitext(name)
                kept = "%s (conflict %s)%s" % (stem, time.strftime("%Y-%m-%d %H-%M-%S"), ext)
                shutil.copy2(remote, os.path.join(os.path.dirname(local), kept))
                os.replace(remote, os.path.join(there, kept))
                conflicts.append((os.path.relpath(remote, store), kept, True))
            if size > int(u["max_upload_size"]) or _tree_size(store) + size > int(u["quota"]):
                raise OSError("%s is too large for the account" % name)
            _status(kSyncAction, {}, "Uploading " + name)
            _status(kSyncFileTransferProgress, {}, "Uploading %s (%s)" % (name, _human(size)))
            os.makedirs(there, exist_ok=True)
            shutil.copy2(local, remote)
        elif verb == "Deleting":
            if not os.path.lexists(remote):
                return False     # went with its folder
            _status(kSyncAction, {}, "Deleting " + name)
            shutil.rmtree(remote) if os.path.isdir(remote) else os.remove(remote)
        else:
            _status(kSyncAction, {}, "Downloading " + name)
            os.makedirs(os.path.dirname(local), exist_ok=True)
            shutil.copy2(remote, local)
        return True

    def root_level_files(self, root):
        """The server keeps no files at the top of the sync folder: ask where they go, and move them."""
        names = tuple(sorted(n for n in os.listdir(root) if os.path.isfile(os.path.join(root, n))
                             and not self.skipped(os.path.join(root, n))))
        target = names and names not in self.refused and _call("FolderForRootFolderFiles", root, "\n".join(names))
        if names and not target:
            self.refused.add(names)
        for n in names if target else ():
            os.makedirs(target, exist_ok=True)
            shutil.move(os.path.join(root, n), os.path.join(target, n))

def _tree_size(folder):
    return sum(os.path.getsize(os.path.join(d, n)) for d, _, files in os.walk(folder) for n in files)

def _start_sync(**flags):
    """Starts the sync thread, or wakes the running one, with the given pass flags set."""
    global _sync
    if _sync and _sync.is_alive() and _sync.stop.is_set():
        _sync.join(30)
    if not (_sync and _sync.is_alive()):
        _sync = SyncThread()
        _sync.__dict__.update(flags)
        return _sync.start()
    _sync.__dict__.update(flags)
    _sync.wake.set()

def StartSync():
    return _start_sync(full=True) or _ok() if _user()[1] else _fail(*NOT_LOGGED_IN)

def StopSync(wait):
    sync = _sync
    if sync and sync.is_alive():
        sync.stop.set()
        if wait and sync is not threading.current_thread():
            sync.join(30)
    return _ok()

def ForceUploads():
    return _start_sync(force_up=True) or _ok() if _user()[1] else _fail(*NOT_LOGGED_IN)

def ForceDownloads():
    return _start_sync(force_down=True) or _ok() if _user()[1] else _fail(*NOT_LOGGED_IN)
# endregion


# region moving the sync folder
def _check_new_parent(u, parent):
    if not os.path.isdir(parent):
        return "The folder %s does not exist." % parent
    if os.path.realpath(parent) == os.path.realpath(u["root"]):
        return "The %s folder is already in %s." % (MY_BOX_FILES, parent)
    if _rel(_sync_folder(u), parent) is not None:
        return "The %s folder cannot be moved into itself." % MY_BOX_FILES
    return "" if os.access(parent, os.W_OK) else "You cannot write to %s." % parent

def CheckNewRootSyncFolderPath(path):
    email, u = _user()
    error = _check_new_parent(u, _real(path)) if u else NOT_LOGGED_IN[1]
    # 003 shows the status text itself when the folder is refused
    return _fail("invalid_path", error, status=error) if error else _ok()

def MoveSyncPoint(old_root, new_parent, progress_cb, failed_folder_cb, failed_file_cb):
    """Moves the sync folder into new_parent, merging with a folder of its name there; of two different
    files the target's stays and the moved one goes to a problem items folder (two-way merge warning)."""
    email, u = _user()
    parent = _real(new_parent)
    error = _check_new_parent(u, parent) if u else NOT_LOGGED_IN[1]
    if error:
        return _fail("invalid_path", error)
    source = _real(old_root).rstrip(os.sep)
    restart = bool(_sync and _sync.is_alive()) or not os.path.isdir(source)
    StopSync(1)
    target = os.path.join(parent, os.path.basename(source))
    total = max(1, sum(len(files) for _, _, files in os.walk(source)))
    done, failed, problems = 0, 0, _user_folder(email, "ProblemItems", time.strftime("%Y%m%d-%H%M%S"))
    for dirpath, dirs, files in os.walk(source):
        into = os.path.join(target, os.path.relpath(dirpath, source))
        try:
            os.makedirs(into, exist_ok=True)
        except OSError:
            failed += 1
            failed_folder_cb(dirpath)
            continue
        for n in files:
            src, dst = os.path.join(dirpath, n), os.path.join(into, n)
            try:
                if os.path.exists(dst) and not filecmp.cmp(src, dst, shallow=False):
                    dst = os.path.join(problems, os.path.relpath(src, source))
                    os.makedirs(os.path.dirname(dst), exist_ok=True)
                shutil.move(src, dst) if not os.path.exists(dst) else os.remove(src)
            except OSError:
                failed += 1
                failed_file_cb(src)
            done += 1
            progress_cb(done, total)
    for dirpath, dirs, files in os.walk(source, topdown=False):
        try:
            os.rmdir(dirpath)
        except OSError:
            pass    # holds what could not be moved
    os.makedirs(target, exist_ok=True)
    progress_cb(total, total)
    with _lock:
        u["root"] = parent
        _write_userinfo(email, u)
        _save()
    if os.path.isdir(problems):
        _call("TwoWayMergeWarning", problems)
    if restart:
        _start_sync()
    _log(20, "sync folder moved to %s, %d items failed" % (target, failed))
    return _ok(root_folder_path=target, failed=failed)
# endregion


# region locks, uploads and share links
def _item(path):
    """(email, record, sync-folder-relative path or None, path) of an item in the sync folder."""
    email, u = _user()
    path = _real(path.replace("\\\\?\\", ""))
    return email, u, (_rel(_sync_folder(u), path) if u else None) or None, path

def LockFile(path, prevent_download, duration_s):
    email, u, rel, path = _item(path)
    if not rel or not os.path.isfile(path):
        return _fail("item_not_found", "%s is not a file in the %s folder." % (path, MY_BOX_FILES))
    now, duration_s = int(time.time()), int(duration_s)
    with _lock:
        locks = _read_json(_user_folder(email, "LockedFiles.json"), {})
        locks[rel] = {"prevent_download": bool(prevent_download), "locked_on": now,
                      "expire_on": now + duration_s if duration_s > 0 else 0}
        _write_json(_user_folder(email, "LockedFiles.json"), locks)
    _call("LockFile", path, u["user_id"], rel, u["user_id"], u["user_id"])
    return _ok()

def UnlockFile(path):
    email, u, rel, path = _item(path)
    with _lock:
        locks = _read_json(_user_folder(email or "", "LockedFiles.json"), {})
        if not rel or locks.pop(rel, None) is None:
            return _fail("not_locked", "%s is not locked." % os.path.basename(path))
        _write_json(_user_folder(email, "LockedFiles.json"), locks)
    _call("UnlockFile", path)
    return _ok()

def GetLockInfo(path):
    email, u, rel, path = _item(path)
    if not rel:
        return _fail("item_not_found", "%s is not in the %s folder." % (path, MY_BOX_FILES))
    lock = _read_json(_user_folder(email, "LockedFiles.json"), {}).get(rel)
    if lock and 0 < lock["expire_on"] <= time.time():
        UnlockFile(path)     # expired
        lock = None
    if not lock:
        return _ok(isLocked=False, isDownloadable=True, userID=-1, userName="", lockedOn="0", expireOn="0")
    return _ok(isLocked=True, isDownloadable=not lock["prevent_download"], userID=u["user_id"], userName=email,
               lockedOn=str(lock["locked_on"]), expireOn=str(lock["expire_on"]))

def UploadFile(path):
    """Puts one file into the account's server store: one of the sync folder at its own place, one from
    outside into the folder of the top-level files (and into the sync folder, as a download would)."""
    email, u, rel, path = _item(path)
    if not u:
        return _fail(*NOT_LOGGED_IN)
    if not os.path.isfile(path):
        return _fail("item_not_found", "%s is not a file." % path)
    rel = rel or os.path.join(os.sep, DEFAULT_SYNC_FOLDER, os.path.basename(path))
    for copy in (_user_folder(email, "ServerFiles") + rel, _sync_folder(u) + rel):
        os.makedirs(os.path.dirname(copy), exist_ok=True)
        if copy != path:
            shutil.copy2(path, copy)
    _log(20, "%s uploaded to %s" % (path, rel))
    return _ok(id=str(zlib.crc32(("%s:%s" % (email, rel)).encode())), folder=os.path.dirname(rel))

def GetShareLink(path):
    email, u, rel, path = _item(path)
    if not rel or not os.path.exists(path):
        return _fail("item_not_found", "%s is not in the %s folder." % (path, MY_BOX_FILES))
    with _lock:
        token = _state["links"].setdefault("%s:%s" % (email, rel), secrets.token_urlsafe(12))
        _save()
    return _ok(sharedLink=token, directLink=token + "/" + quote(os.path.basename(path)) if os.path.isfile(path) else None)
# endregion

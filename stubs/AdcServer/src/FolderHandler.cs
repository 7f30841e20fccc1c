// Stand-in for the product's web service (ADC), which can't be had: the WebDAV folders collection,
// a folder tree kept on disk (PROPFIND, MKCOL, PUT, GET, MOVE, COPY, DELETE) and its "changes"
// twin that lists only what changed since a date; a read-only folder refuses a new folder with a
// reason. Level one of the tree holds clients, level two their matters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AdcServer
{
    public class FolderHandler
    {
        public static readonly XNamespace Dav = "DAV:";
        public static readonly XNamespace Pa = "PersonalAgent:";

        private readonly AdcService _service;

        public FolderHandler(AdcService service)
        {
            _service = service;
        }

        private Store Store { get { return _service.Store; } }

        public void Serve(Call call, Account account, string rest, bool changes)
        {
            var relative = rest.Trim('/');
            if (changes)
            {
                if (call.Method == "PROPFIND") Delta(call, account, relative);
                else call.Empty(405);
                return;
            }

            switch (call.Method)
            {
                case "PROPFIND": PropFind(call, account, relative); break;
                case "MKCOL": MkCol(call, account, relative); break;
                case "PUT": Put(call, account, relative); break;
                case "GET": Get(call, account, relative); break;
                case "MOVE": MoveOrCopy(call, account, relative, true); break;
                case "COPY": MoveOrCopy(call, account, relative, false); break;
                case "DELETE": Delete(call, account, relative); break;
                default: call.Empty(405); break;
            }
        }

        #region Listing

        private void PropFind(Call call, Account account, string relative)
        {
            ItemMeta item;
            if (!account.Items.TryGetValue(relative, out item))
            {
                call.Empty(404);
                return;
            }

            var depth = call.Header("Depth");
            var foldersOnly = string.Equals(call.Header("FoldersOnly"), "true", StringComparison.OrdinalIgnoreCase);
            var listed = new List<string> { relative };
            if (item.IsFolder && depth != "0")
            {
                var descendants = depth == "1" ? Children(account, relative) : Descendants(account, relative);
                listed.AddRange(descendants.Where(p => !foldersOnly || account.Items[p].IsFolder));
            }

            Answer(call, account, listed);
        }

        /// <summary>
        /// PROPFIND on the changes collection: the folder and those of its children that changed after
        /// the X-LastModifiedDate header.
        /// </summary>
        private void Delta(Call call, Account account, string relative)
        {
            ItemMeta item;
            var since = AdcService.ParseDate(call.Header("X-LastModifiedDate"));
            if (since == null)
            {
                call.Empty(400);
                return;
            }
            if (!account.Items.TryGetValue(relative, out item) || !item.IsFolder)
            {
                call.Empty(404);
                return;
            }

            var listed = new List<string> { relative };
            listed.AddRange(Children(account, relative).Where(p => account.Items[p].ChangedUtc > since.Value));
            Answer(call, account, listed);
        }

        private void Answer(Call call, Account account, List<string> listed)
        {
            var multistatus = new XElement(Dav + "multistatus",
                new XAttribute(XNamespace.Xmlns + "D", Dav),
                new XAttribute(XNamespace.Xmlns + "x", Pa),
                listed.Select(p => Response(call, account, p)));
            call.SetHeader("X-LastModifiedDate", AdcService.Rfc1123(DateTime.UtcNow));
            call.SetHeader("Expires", AdcService.Rfc1123(DateTime.UtcNow + _service.ListingLifetime));
            call.Xml(207, multistatus);
        }

        private XElement Response(Call call, Account account, string relative)
        {
            var meta = account.Items[relative];
            var name = relative.Length == 0 ? "folders" : relative.Substring(relative.LastIndexOf('/') + 1);
            var prop = new XElement(Dav + "prop",
                new XElement(Dav + "displayname", name),
                new XElement(Dav + "resourcetype", meta.IsFolder ? new XElement(Dav + "collection") : null),
                new XElement(Dav + "creationdate", meta.CreatedUtc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                new XElement(Dav + "getlastmodified", AdcService.Rfc1123(meta.OriginalModification ?? meta.ChangedUtc)),
                new XElement(Pa + "itemid", relative.Length == 0 ? "root" : meta.Id),
                new XElement(Pa + "itemtype", ItemType(relative, meta)));
            if (!meta.IsFolder)
            {
                prop.Add(new XElement(Dav + "getcontentlength", new FileInfo(Store.DiskPath(account, relative)).Length),
                         new XElement(Dav + "getcontenttype", "application/octet-stream"));
            }
            if (meta.OriginalCreation != null) prop.Add(new XElement(Pa + "originalcreationdate", meta.OriginalCreation.Value.ToString("o")));
            if (meta.OriginalModification != null) prop.Add(new XElement(Pa + "originalmodificationdate", meta.OriginalModification.Value.ToString("o")));
            if (meta.Hidden) prop.Add(new XElement(Pa + "ishidden", "1"));
            if (meta.ReadOnly) prop.Add(new XElement(Pa + "readonly", "1"));
            if (meta.EmailUnread != null) prop.Add(new XElement(Pa + "emailunread", meta.EmailUnread));

            return new XElement(Dav + "response",
                new XElement(Dav + "href", Href(call, relative)),
                new XElement(Dav + "propstat", prop, new XElement(Dav + "status", "HTTP/1.1 200 OK")));
        }

        /// <summary>The absolute URL of an item (escaped, no trailing slash).</summary>
        public string Href(Call call, string relative)
        {
            var url = _service.CollectionUrl(call, "folders");
            foreach (var part in relative.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                url += "/" + Uri.EscapeDataString(part);
            }
            return url;
        }

        public static string ItemType(string relative, ItemMeta meta)
        {
            if (!meta.IsFolder) return relative.EndsWith(".msg", StringComparison.OrdinalIgnoreCase) ? "Email" : "StdFile";
            switch (Level(relative))
            {
                case 0: return "Folder";
                case 1: return "Client";
                case 2: return "Matter";
                default: return "Subfolder";
            }
        }

        public static int Level(string relative)
        {
            return relative.Length == 0 ? 0 : relative.Count(c => c == '/') + 1;
        }

        public static string Parent(string relative)
        {
            var index = relative.LastIndexOf('/');
            return index < 0 ? "" : relative.Substring(0, index);
        }

        public static IEnumerable<string> Children(Account account, string relative)
        {
            var prefix = relative.Length == 0 ? "" : relative + "/";
            return account.Items.Keys
                .Where(p => p.Length > 0 && p.StartsWith(prefix, StringComparison.Ordinal) && p.IndexOf('/', prefix.Length) < 0)
                .OrderBy(p => p, StringComparer.Ordinal)
                .ToList();
        }

        public static IEnumerable<string> Descendants(Account account, string relative)
        {
            var prefix = relative.Length == 0 ? "" : relative + "/";
            return account.Items.Keys
                .Where(p => p.Length > 0 && p.StartsWith(prefix, StringComparison.Ordinal))
                .OrderBy(p => p, StringComparer.Ordinal)
                .ToList();
        }

        #endregion

        #region Changes

        private void MkCol(Call call, Account account, string relative)
        {
            ItemMeta parent;
            if (relative.Length == 0 || account.Items.ContainsKey(relative))
            {
                call.Empty(405);
                return;
            }
            if (!account.Items.TryGetValue(Parent(relative), out parent) || !parent.IsFolder)
            {
                call.Empty(409);
                return;
            }
            if (parent.ReadOnly)
            {
                call.Text(403, "The folder " + Parent(relative) + " is read-only.");
                return;
            }

            var meta = new ItemMeta { IsFolder = true };
            var body = call.BodyXml();
            if (body != null)
            {
                foreach (var property in body.Descendants().Where(e => !e.HasElements))
                {
                    var value = property.Value.Trim();
                    switch (property.Name.LocalName.ToLowerInvariant())
                    {
                        case "x-ishidden": meta.Hidden = value == "1" || value.ToLowerInvariant() == "true"; break;
                        case "x-readonly": meta.ReadOnly = value == "1" || value.ToLowerInvariant() == "true"; break;
                        case "x-originalmodificationdate": meta.OriginalModification = AdcService.ParseDate(value); break;
                        case "x-originalcreationdate": meta.OriginalCreation = AdcService.ParseDate(value); break;
                        case "x-matterstatus": meta.MatterStatus = value; break;
                        case "x-clienttype": meta.ClientType = value; break;
                    }
                }
            }

            Directory.CreateDirectory(Store.DiskPath(account, relative));
            account.Items[relative] = meta;
            Touch(account, Parent(relative));
            Store.Save();
            call.SetHeader("X-LastModifiedDate", AdcService.Rfc1123(meta.ChangedUtc));
            call.SetHeader("X-CreationDate", AdcService.Rfc1123(meta.CreatedUtc));
            call.Empty(201);
        }

        private void Put(Call call, Account account, string relative)
        {
            var validation = call.Header("X-File-Size") != null;
            long size = validation ? long.Parse(call.Header("X-File-Size"), CultureInfo.InvariantCulture) : call.Body().LongLength;

            var refusal = CheckWrite(call, account, relative, size);
            if (refusal != 0)
            {
                call.Empty(refusal);
                return;
            }
            if (validation)
            {
                // Only a check: the real PUT would be accepted.
                call.Empty(202);
                return;
            }

            ItemMeta meta;
            var existed = account.Items.TryGetValue(relative, out meta);
            if (!existed) meta = new ItemMeta();
            meta.ChangedUtc = DateTime.UtcNow;
            meta.OriginalCreation = AdcService.ParseDate(call.Header("X-OriginalCreationDate")) ?? meta.OriginalCreation ?? meta.CreatedUtc;
            meta.OriginalModification = AdcService.ParseDate(call.Header("X-OriginalModificationDate")) ?? meta.ChangedUtc;
            if (call.Header("X-EmailUnread") != null) meta.EmailUnread = call.Header("X-EmailUnread");

            File.WriteAllBytes(Store.DiskPath(account, relative), call.Body());
            account.Items[relative] = meta;
            Touch(account, Parent(relative));
            Store.Save();
            call.SetHeader("X-LastModifiedDate", AdcService.Rfc1123(meta.ChangedUtc));
            call.Empty(existed ? 204 : 201);
        }

        /// <summary>
        /// The checks a file write passes (also answered to a validation PUT): 0 when it may go ahead,
        /// else the status that refuses it.
        /// </summary>
        private int CheckWrite(Call call, Account account, string relative, long size)
        {
            ItemMeta parent, existing;
            if (relative.Length == 0 || !account.Items.TryGetValue(Parent(relative), out parent) || !parent.IsFolder) return 404;
            if (parent.ReadOnly) return 403;
            if (account.Items.TryGetValue(relative, out existing))
            {
                if (existing.IsFolder) return 405;
                if (!string.Equals(call.Header("Overwrite"), "T", StringComparison.OrdinalIgnoreCase)) return 409;
            }
            if (account.FileTypes.Count > 0)
            {
                var extension = Path.GetExtension(relative).ToLowerInvariant();
                var allowed = account.FileTypes.Select(x => (XElement.Parse(x).Element("Extension")?.Value ?? "").Trim().ToLowerInvariant());
                if (!allowed.Contains(extension)) return 403;
            }
            if (account.StorageLimit > 0)
            {
                var used = account.Items.Where(i => !i.Value.IsFolder && i.Key != relative).Sum(i => new FileInfo(Store.DiskPath(account, i.Key)).Length);
                if (used + size > account.StorageLimit) return 507;
            }
            return 0;
        }

        private void Get(Call call, Account account, string relative)
        {
            ItemMeta meta;
            if (!account.Items.TryGetValue(relative, out meta))
            {
                call.Empty(404);
                return;
            }
            if (meta.IsFolder)
            {
                call.Empty(405);
                return;
            }
            call.SetHeader("X-LastModifiedDate", AdcService.Rfc1123(meta.ChangedUtc));
            call.SetHeader("X-CreationDate", AdcService.Rfc1123(meta.CreatedUtc));
            if (meta.OriginalCreation != null) call.SetHeader("X-OriginalCreationDate", meta.OriginalCreation.Value.ToString("o"));
            if (meta.OriginalModification != null) call.SetHeader("X-OriginalModificationDate", meta.OriginalModification.Value.ToString("o"));
            call.Bytes(200, File.ReadAllBytes(Store.DiskPath(account, relative)), "application/octet-stream");
        }

        private void MoveOrCopy(Call call, Account account, string relative, bool move)
        {
            ItemMeta source, targetParent;
            if (!account.Items.TryGetValue(relative, out source) || relative.Length == 0)
            {
                call.Empty(404);
                return;
            }

            var target = TargetOf(call, call.Header("Destination"));
            if (target == null)
            {
                call.Empty(400);
                return;
            }
            var rename = call.Header("Rename");
            if (!string.IsNullOrEmpty(rename))
            {
                var parentPath = Parent(target);
                target = parentPath.Length == 0 ? rename : parentPath + "/" + rename;
            }

            if (target == relative)
            {
                call.Empty(move ? 201 : 403);
                return;
            }
            if (target.StartsWith(relative + "/", StringComparison.Ordinal))
            {
                call.Empty(409);
                return;
            }
            if (!account.Items.TryGetValue(Parent(target), out targetParent) || !targetParent.IsFolder)
            {
                call.Empty(409);
                return;
            }
            if (targetParent.ReadOnly || (move && account.Items[Parent(relative)].ReadOnly))
            {
                call.Empty(403);
                return;
            }
            if (account.Items.ContainsKey(target))
            {
                if (!string.Equals(call.Header("Overwrite"), "T", StringComparison.OrdinalIgnoreCase))
                {
                    call.Empty(412);
                    return;
                }
                Remove(account, target);
            }

            var disk = Store.DiskPath(account, relative);
            var targetDisk = Store.DiskPath(account, target);
            var moved = new[] { relative }.Concat(source.IsFolder ? Descendants(account, relative) : new string[0]).ToList();
            if (move)
            {
                if (source.IsFolder) Directory.Move(disk, targetDisk); else File.Move(disk, targetDisk);
            }
            else
            {
                CopyOnDisk(disk, targetDisk, source.IsFolder);
            }

            foreach (var path in moved)
            {
                var newPath = target + path.Substring(relative.Length);
                var meta = account.Items[path];
                if (move)
                {
                    account.Items.Remove(path);
                    meta.ChangedUtc = DateTime.UtcNow;
                    account.Items[newPath] = meta;
                }
                else
                {
                    account.Items[newPath] = meta.CopyWithNewId();
                }
            }
            Touch(account, Parent(target));
            if (move) Touch(account, Parent(relative));
            Store.Save();
            call.Empty(201);
        }

        private static void CopyOnDisk(string from, string to, bool folder)
        {
            if (!folder)
            {
                File.Copy(from, to, true);
                return;
            }
            Directory.CreateDirectory(to);
            foreach (var directory in Directory.GetDirectories(from)) CopyOnDisk(directory, Path.Combine(to, Path.GetFileName(directory)), true);
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
        }

        /// <summary>The tree path a Destination URL names, or null when it is not in this folders collection.</summary>
        private string TargetOf(Call call, string destination)
        {
            Uri uri;
            if (string.IsNullOrEmpty(destination) || !Uri.TryCreate(destination, UriKind.Absolute, out uri)) return null;
            var path = Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/');
            var prefix = "/remote/dav/" + call.Version + "/folders";
            if (!path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase)) return null;
            return path.Substring(prefix.Length + 1);
        }

        private void Delete(Call call, Account account, string relative)
        {
            ItemMeta meta;
            if (relative.Length == 0 || !account.Items.TryGetValue(relative, out meta))
            {
                call.Empty(404);
                return;
            }
            if (account.Items[Parent(relative)].ReadOnly)
            {
                call.Empty(403);
                return;
            }
            Remove(account, relative);
            Touch(account, Parent(relative));
            Store.Save();
            call.Empty(204);
        }

        /// <summary>
        /// Removes an item and all below it. Matters that go take their calendar events with them,
        /// and the deletion is recorded for the calendar changes.
        /// </summary>
        private void Remove(Account account, string relative)
        {
            var meta = account.Items[relative];
            var gone = new[] { relative }.Concat(meta.IsFolder ? Descendants(account, relative) : new string[0]).ToList();
            foreach (var path in gone)
            {
                var item = account.Items[path];
                if (item.IsFolder && Level(path) == 2)
                {
                    account.Events.RemoveAll(e => e.MatterId == item.Id);
                    account.Deletions.Add(new EventDeletion { MatterId = item.Id, WholeMatter = true, DeletedUtc = DateTime.UtcNow });
                }
                account.Items.Remove(path);
            }

            var disk = Store.DiskPath(account, relative);
            if (meta.IsFolder) Directory.Delete(disk, true); else File.Delete(disk);
        }

        private static void Touch(Account account, string folder)
        {
            ItemMeta meta;
            if (account.Items.TryGetValue(folder, out meta)) meta.ChangedUtc = DateTime.UtcNow;
        }

        #endregion
    }
}

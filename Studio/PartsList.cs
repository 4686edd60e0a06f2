/*
 * Keeps the parts of one form in z order, with a separate list of the selected ones and an
 * undo/redo history. Each history entry is a byte snapshot made by running every part's Export in
 * list order. Undo and Redo rebuild the part list from a snapshot through CreateParts and Import.
 * Edits that should be undoable call UpdateHistory afterwards. Adding a part by type, deleting the
 * selection and moving through history also raise OnDataModify.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;

namespace Studio
{
    /// <summary>
    /// パーツのリストクラス。
    /// </summary>
    public class PartsList : IEnumerable
    {
        // スキン仕様バージョン
        public static readonly byte[] SkinVersion = { 2, 0 };

        #region プロパティ・フィールド

        // パーツのリスト
        private List<PartsOnForm> partslist;

        // 選択されたパーツのリスト
        private List<PartsOnForm> sellist;

        #endregion

        #region コレクション処理

        /// <summary>クラスライブラリの慣例に従って、この型の反復子の役割を果たす列挙子を返します。</summary>
        /// <returns>反復処理に使用できるオブジェクト。</returns>
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates parts back to front.
            return partslist.GetEnumerator();
        }

        #endregion

        #region シリアライズ

        /// <summary>初期化を行います。</summary>
        public void Initialize()
        {
            // Replaces both lists but leaves the history alone.
            partslist = new List<PartsOnForm>();
            sellist = new List<PartsOnForm>();
        }

        /// <summary>コンストラクタ</summary>
        public PartsList()
        {
            // Must run before InitHistory, which serializes partslist, so the first snapshot is
            // the empty list.
            Initialize();

            // 最初に状態を記録
            InitHistory();
        }

        /// <summary>指定された座標位置にあるパーツの状態を返します。</summary>
        /// <param name="pt">座標</param>
        /// <returns>パーツの状態</returns>
        public PartsStatus GetPartsState(Point pt)
        {
            PartsStatus ps;
            // Scanning from the end means the frontmost part under pt wins when parts overlap.
            for (int i = partslist.Count - 1; i >= 0; i--)
            {
                ps = partslist[i].GetPartsState(pt);
                if (ps.type != PartsStateType.None)
                    return ps;
            }

            // Reached when nothing is hit, including when the list is empty.
            ps.type = PartsStateType.None;
            ps.index = 0;
            ps.parts = null;
            return ps;
        }

        /// <summary>パーツの個数</summary>
        public int Count
        {
            get { return partslist.Count; }
        }

        /// <summary>指定されたパーツを削除します。</summary>
        /// <param name="parts">パーツ</param>
        public bool RemoveParts(PartsOnForm parts)
        {
            // Returns false if the part was not in the list; the selection and history are not
            // touched.
            return partslist.Remove(parts);
        }

        /// <summary>指定されたパーツを追加します。</summary>
        /// <param name="p">パーツ</param>
        public void AppendParts(PartsOnForm p)
        {
            // The list holds at most 255 parts; above that the call silently does nothing and no
            // history is recorded.
            if (partslist.Count < 255)
                partslist.Add(p);
        }

        /// <summary>指定の種類のパーツを追加します。</summary>
        /// <param name="type">種類</param>
        public PartsOnForm AppendParts(PartsType type, Rectangle rect)
        {
            // Returns null when the list is full, so callers must check; otherwise the new part
            // goes to the front and the addition becomes undoable.
            if (partslist.Count < 255)
            {
                PartsOnForm parts = PartsOnForm.CreateParts(type);
                parts.partsrect = rect;
                partslist.Add(parts);

                // フォームの状態を記録
                UpdateHistory();

                return parts;
            }
            return null;
        }

        /// <summary>指定されたパーツを置き換えます。</summary>
        /// <param name="data">パーツ</param>
        private void ReplaceParts(PartsOnForm data)
        {
            // Removing and then appending moves the part to the front, and the removal frees a
            // slot so the append is not blocked by the cap.
            RemoveParts(data);
            AppendParts(data);
        }

        /// <summary>選択したパーツを背面に持って行きます。</summary>
        public void SendBack()
        {
            // 選択パーツを背面に持っていくには、
            // コレクションを前面から順にいじらなくてはいけない。
                
            // 選択パーツリストをコピー（操作中にいじりたくない）
            List<PartsOnForm> selcopy = new List<PartsOnForm>();
            // The selection is copied before the loop so it can be walked while partslist is
            // reordered.
            foreach (PartsOnForm s in sellist)
                selcopy.Add(s);

            // 選択パーツを順番に処理
            foreach (PartsOnForm p in selcopy)
            {
                // Example: partslist [X,A,Y,B] with selection [A,B] becomes [A,X,Y,B] and then
                // [B,A,X,Y], so the last selected part ends up backmost. No history entry is
                // recorded here.
                partslist.Remove(p);
                partslist.Insert(0, p);
            }
        }

        /// <summary>フォームの情報が変化した時のイベントハンドラ</summary>
        public delegate void DataModifyHandler();

        /// <summary>フォームの情報が変化した時のイベント</summary>
        public event DataModifyHandler OnDataModify = null;

        #region 元に戻す・やり直しの処理

        /// <summary>Undo可能かどうかを返します。</summary>
        public bool CanUndo
        {
            get { return historypos > 0; }
        }

        /// <summary>Redo可能かどうかを返します。</summary>
        public bool CanRedo
        {
            // After InitHistory the history always holds at least one entry.
            get { return historypos < (history.Count - 1); }
        }

        // ヒストリー履歴
        private List<byte[]> history;

        // 現在のヒストリー位置
        private int historypos;

        /// <summary>ヒストリーを初期化します。</summary>
        public void InitHistory()
        {
            history = new List<byte[]>();
            history.Add(Serialize(partslist));
            historypos = 0;
        }

        /// <summary>ヒストリーをリセットます。</summary>
        public void ResetHistory()
        {
            // Keeps only the current snapshot, so afterwards neither Undo nor Redo is possible.
            byte[] data = history[historypos];
            history.Clear();
            history.Add(data);
            historypos = 0;
        }

        /// <summary>
        /// ヒストリーに残っているRedo情報を削除します。
        /// つまり、現在地点以降の情報が削除されることになります。
        /// </summary>
        public void RemoveRedo()
        {
            if ((history.Count > 0) && (historypos != (history.Count - 1)))
            {
                // 残りの個数分ループ
                int length = history.Count;
                // RemoveAt(pos) is repeated because later entries shift down; with Count 5 and
                // historypos 1 it removes three times and leaves two entries.
                int pos = historypos + 1;
                for (int i = pos; i < length; i++)
                    history.RemoveAt(pos);
            }
        }

        /// <summary>
        /// 二つのバイナリデータを比較します。
        /// </summary>
        public static bool Equals(byte[] p1, byte[] p2)
        {
            // 同一ならTrue
            if (p1 == p2)
                return true;

            // データ長が違うなら不一致。
            int length = p1.Length;
            if (length != p2.Length)
                return false;

            // 各データも比較。
            for (int i = 0; i < length; i++)
            {
                if (p1[i] != p2[i])
                    return false;
            }

            // 一致したのでTrue
            return true;
        }

        /// <summary>
        /// ヒストリーを更新します。
        /// </summary>
        public void UpdateHistory()
        {
            // 直前と同じ状態なら記録しない。
            if (Equals(Serialize(partslist), history[historypos]))
                return;

            // Redo entries past historypos are dropped first, so the new snapshot follows the
            // current one.
            RemoveRedo();
            history.Add(Serialize(partslist));
            historypos = history.Count - 1;

            // 変化したことを知らせる
            if (OnDataModify != null)
                OnDataModify();
        }

        /// <summary>一つ元に戻します。</summary>
        public void Undo()
        {
            if (CanUndo)
            {
                // Moves the position first and then loads that snapshot. The deserialized parts
                // are new instances, and sellist is not updated here.
                partslist = Deserialize(history[--historypos]);

                // 元に戻したことを知らせる
                if (OnDataModify != null)
                    OnDataModify();
            }
        }

        /// <summary>一つやり直します。</summary>
        public void Redo()
        {
            if (CanRedo)
            {
                // Moves the position first and then loads that snapshot, as in Undo.
                partslist = Deserialize(history[++historypos]);

                // やり直したことを知らせる
                if (OnDataModify != null)
                    OnDataModify();
            }
        }

        /// <summary>現在のデータを、指定されたストリームにシリアライズする。</summary>
        /// <param name="s">シリアライズ先のストリーム</param>
        public void Serialize(Stream s)
        {
            Serialize(s, partslist);
        }

        /// <summary>指定されたリストを、指定されたストリームにシリアライズする。</summary>
        /// <param name="s">シリアライズ先のストリーム</param>
        /// <param name="list">パーツリスト</param>
        protected static void Serialize(Stream s, List<PartsOnForm> list)
        {
            // There is no header or count. Deserialize reads records until the stream ends, and
            // expects each record to start with the type byte it passes to CreateParts, followed
            // by the data Import reads.
            foreach (PartsOnForm p in list)
                p.Export(s);
        }

        /// <summary>指定されたリストを、呼び出し側にシリアライズする。</summary>
        /// <param name="list">パーツリスト</param>
        public static byte[] Serialize(List<PartsOnForm> list)
        {
            MemoryStream ms = new MemoryStream();
            Serialize(ms, list);

            // An empty list gives an empty array.
            return ms.ToArray();
        }

        /// <summary>選択されたデータを、呼び出し側にシリアライズする。</summary>
        /// <returns>シリアライズデータ</returns>
        public byte[] SerializeSelection()
        {
            // Parts are written in selection order, not z order.
            return Serialize(sellist);
        }

        /// <summary>コンストラクタ</summary>
        public PartsList(Stream s, byte[] ver)
        {
            Initialize();
            // InitHistory first stores an empty snapshot, which is replaced once the stream has
            // been loaded.
            InitHistory();

            partslist = Deserialize(s, ver);
            // Replacing entry 0 makes the loaded state the undo baseline, so CanUndo starts false;
            // the bytes are re-exported in the current format rather than copied from the input.
            history[0] = Serialize(partslist);
        }

        /// <summary>指定されたストリームから、パーツリストを返す。</summary>
        /// <param name="s">シリアライズデータのストリーム</param>
        /// <param name="ver">スキン仕様バージョン</param>
        /// <returns>パーツリスト</returns>
        protected static List<PartsOnForm> Deserialize(Stream s, byte[] ver)
        {
            List<PartsOnForm> newlist = new List<PartsOnForm>();

            // シリアライズデータの最後に到達するまでループ
            long end = s.Length;
            // The stream must support Length and Position; parts are read until the end is
            // reached.
            while (s.Position < end)
            {
                // The guard above keeps ReadByte from returning -1 here; the byte must be a
                // PartsType value.
                PartsOnForm p = PartsOnForm.CreateParts((PartsType)s.ReadByte());
                p.Import(s, ver);
                newlist.Add(p);
            }

            return newlist;
        }

        /// <summary>指定されたバイナリデータから、パーツリストを返す。</summary>
        /// <param name="buffer">シリアライズデータ</param>
        /// <returns>パーツリスト</returns>
        public static List<PartsOnForm> Deserialize(byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                // Snapshots are always written by the current Export, so they are read back with
                // SkinVersion.
                return Deserialize(ms, SkinVersion);
            }
        }

        #endregion

        /// <summary>選択状態をリセットします。</summary>
        public void ResetSelection()
        {
            // 現在の選択を解除
            foreach (PartsOnForm oldp in sellist)
                oldp.Selected = false;

            // 現在の選択を解除
            sellist.Clear();
        }

        /// <summary>リストにパーツを追加します。</summary>
        /// <param name="p">パーツ</param>
        public void AddSelection(PartsOnForm p)
        {
            // フォームは選択できない
            if (p.Type == PartsType.Form)
                return;

            // Duplicates are not checked, so adding the same part twice lists it twice.
            p.Selected = true;
            sellist.Add(p);
        }

        /// <summary>指定されたパーツを選択状態から解除します。</summary>
        /// <param name="p">パーツ</param>
        public void Unselect(PartsOnForm p)
        {
            p.Selected = false;
            // Only the first occurrence is removed from the selection.
            sellist.Remove(p);
        }

        /// <summary>選択されたパーツの個数を返します。</summary>
        public int SelectedCount
        {
            get { return sellist.Count; }
        }

        /// <summary>選択されているパーツは、一個だけの時だけそれを返します。</summary>
        public PartsBase OnlySelectedParts
        {
            get
            {
                // Returns null both when nothing is selected and when several parts are selected.
                if (sellist.Count != 1)
                    return null;

                return sellist[0];
            }
        }

        /// <summary>指定された順番に位置する選択パーツを返します。</summary>
        /// <param name="pos">順番</param>
        public PartsBase GetSelectionAt(int pos)
        {
            // An out-of-range pos throws from the List indexer.
            return sellist[pos];
        }

        /// <summary>選択状態にあるパーツを削除します。</summary>
        public void RemoveSelectionParts()
        {
            // パーツを削除
            foreach (PartsOnForm p in sellist)
            {
                p.Selected = false;
                // Only partslist changes inside the loop, so the enumeration over sellist stays
                // valid.
                RemoveParts(p);
            }

            // The selection is cleared after the loop; clearing it inside the loop would break the
            // enumeration.
            sellist.Clear();

            // フォームの状態を記録
            UpdateHistory();
        }

        /// <summary>選択状態にあるパーツのリストを返します。</summary>
        public ReadOnlyCollection<PartsOnForm> SelectionList
        {
            get
            {
                // The view is live and reflects later selection changes.
                return sellist.AsReadOnly();
            }
        }

        /// <summary>指定されたパーツを最前面に持ってきます。</summary>
        /// <param name="data">パーツ</param>
        public void MoveToLast(PartsOnForm data)
        {
            // Moves the part to the front of the z order without recording history.
            partslist.Remove(data);
            partslist.Add(data);
        }

        #endregion
    }
}

namespace ObleDor
{
    /// <summary>
    /// 通信結果
    /// </summary>
    public enum Eval
    {
        OK,         //正常
        NG,         //応答異常(NAK等)
        TIMEOUT,    //タイムアウト
        BCC,        //BCC不一致
        DISCON,     //未接続
        SYSTEM,     //システムエラー
        LENGTH,     //データ長異常
        EXCEPTION   //例外発生
    }

    /// <summary>
    /// コマンドのモード指定値
    /// </summary>
    public enum cmd_code : byte
    {
        /// <summary>
        /// Values repeat across the three groups: 0x01 has three names and 0x00 has two. Read a
        /// byte only in terms of the command it goes with, since ToString may return any of the
        /// matching names.
        /// </summary>
        PT_SPEED_BUTTON_PAN_SET = 0x01,     //速度ボタン設定(パン)
        PT_SPEED_BUTTON_TILT_SET = 0x02,    //速度ボタン設定(チルト)
        PT_SPEED_BUTTON_PAN_RESET = 0x11,   //速度ボタン初期化(パン)
        PT_SPEED_BUTTON_TILT_RESET = 0x12,  //速度ボタン初期化(チルト)

        PT_MOVE_RANGE_DISABLE = 0x00,       //可動範囲指定無し
        PT_MOVE_RANGE_ENABLE = 0x01,        //可動範囲指定あり
        PT_MOVE_RANGE_NOT_CHANGED = 0x0F,   //可動範囲変更なし

        PT_USER_HP_DELETE = 0x00,           //ユーザーホーム削除
        PT_USER_HP_CURR_POS = 0x01,         //現在位置をユーザーホームに設定
        PT_USER_HP_SPEC_POS = 0x02,         //指定位置をユーザーホームに設定
    }
}

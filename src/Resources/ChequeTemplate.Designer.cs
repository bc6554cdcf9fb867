namespace Brarovo.Front.Api.BoiteNoire.Resources {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ChequeTemplate {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ChequeTemplate() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Brarovo.Front.Api.BoiteNoire.Resources.ChequeTemplate", typeof(ChequeTemplate).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {#Amount} x {#Name}.
        /// </summary>
        internal static string Amount_x_Name {
            get {
                return ResourceManager.GetString("Amount_x_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Артикулов.
        /// </summary>
        internal static string Articles {
            get {
                return ResourceManager.GetString("Articles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось распечатать накладную.
        /// </summary>
        internal static string BillChequeFailedMessage {
            get {
                return ResourceManager.GetString("BillChequeFailedMessage", resourceCulture);
            }
        }
        
        internal static string BillChequeTitle {
            get {
                return ResourceManager.GetString("BillChequeTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сумма принимаемая.
        /// </summary>
        internal static string CashPayment {
            get {
                return ResourceManager.GetString("CashPayment", resourceCulture);
            }
        }
        
        internal static string CompanyAddress {
            get {
                return ResourceManager.GetString("CompanyAddress", resourceCulture);
            }
        }
        
        internal static string CompanyTaxId {
            get {
                return ResourceManager.GetString("CompanyTaxId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Контр. данные ФДМ.
        /// </summary>
        internal static string ControlData {
            get {
                return ResourceManager.GetString("ControlData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время/Дата.
        /// </summary>
        internal static string DateTime {
            get {
                return ResourceManager.GetString("DateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на SN ФДМ .
        /// </summary>
        internal static string FDMSerialNumber {
            get {
                return ResourceManager.GetString("FDMSerialNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Документ не фискальный.
        /// </summary>
        internal static string IsNotFiscalDocument {
            get {
                return ResourceManager.GetString("IsNotFiscalDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дисконт {v}%.
        /// </summary>
        internal static string LineDiscount {
            get {
                return ResourceManager.GetString("LineDiscount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя:.
        /// </summary>
        internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оператор.
        /// </summary>
        internal static string Operator {
            get {
                return ResourceManager.GetString("Operator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внесение.
        /// </summary>
        internal static string PayIn {
            get {
                return ResourceManager.GetString("PayIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Платежи.
        /// </summary>
        internal static string Payments {
            get {
                return ResourceManager.GetString("Payments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выемка.
        /// </summary>
        internal static string PayOut {
            get {
                return ResourceManager.GetString("PayOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ХЭШ/ПЛУ.
        /// </summary>
        internal static string PluHash {
            get {
                return ResourceManager.GetString("PluHash", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на SN заводской.
        /// </summary>
        internal static string PosSerialNumber {
            get {
                return ResourceManager.GetString("PosSerialNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия ПО.
        /// </summary>
        internal static string PosVersion {
            get {
                return ResourceManager.GetString("PosVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Цена/Ндс.
        /// </summary>
        internal static string Price_Vat {
            get {
                return ResourceManager.GetString("Price_Vat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на № Регистрации чека.
        /// </summary>
        internal static string ReceiptCounter {
            get {
                return ResourceManager.GetString("ReceiptCounter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дисконт чека {v}%.
        /// </summary>
        internal static string ReceiptDiscount {
            get {
                return ResourceManager.GetString("ReceiptDiscount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подпись чека.
        /// </summary>
        internal static string ReceiptSignature {
            get {
                return ResourceManager.GetString("ReceiptSignature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возврат.
        /// </summary>
        internal static string RefundVatReceipt {
            get {
                return ResourceManager.GetString("RefundVatReceipt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Документ подписан.
        /// </summary>
        internal static string SignDateTime {
            get {
                return ResourceManager.GetString("SignDateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Облагаемая сумма:.
        /// </summary>
        internal static string TaxableAmount {
            get {
                return ResourceManager.GetString("TaxableAmount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пользователь с таким номером не найден в учетной системе..
        /// </summary>
        internal static string TaxIdFormat {
            get {
                return ResourceManager.GetString("TaxIdFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ТЕРМИНАЛ.
        /// </summary>
        internal static string Terminal {
            get {
                return ResourceManager.GetString("Terminal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на СУММА.
        /// </summary>
        internal static string Total {
            get {
                return ResourceManager.GetString("Total", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сумма.
        /// </summary>
        internal static string TotalAmount {
            get {
                return ResourceManager.GetString("TotalAmount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на № Смены.
        /// </summary>
        internal static string Transaction {
            get {
                return ResourceManager.GetString("Transaction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НДС.
        /// </summary>
        internal static string VAT {
            get {
                return ResourceManager.GetString("VAT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Стоимость товаров (Работ, Услуг), освобожденных от обложения НДС:.
        /// </summary>
        internal static string VatAmount {
            get {
                return ResourceManager.GetString("VatAmount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ННН.
        /// </summary>
        internal static string VatReceipt {
            get {
                return ResourceManager.GetString("VatReceipt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ИТОГО.
        /// </summary>
        internal static string VatTotalName {
            get {
                return ResourceManager.GetString("VatTotalName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на УИН:.
        /// </summary>
        internal static string VSCIdentificationNumber {
            get {
                return ResourceManager.GetString("VSCIdentificationNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Х-Отчет на {0}.
        /// </summary>
        internal static string XZReportTitle {
            get {
                return ResourceManager.GetString("XZReportTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Z-отчет №.
        /// </summary>
        internal static string ZReportNumber {
            get {
                return ResourceManager.GetString("ZReportNumber", resourceCulture);
            }
        }
    }
}

/*
 * Holds JavaScript that reads total, regular and exclusive point amounts from the rendered
 * MakerWorld points page and returns them as canonical decimal strings, or null whenever a value
 * is in doubt. privatePointRead drives it. findAmount tries itemprop or data-field markers, then
 * visible captions, then leaves that hold both caption and number. compactFields then cross-checks
 * paired regular/exclusive cards. Parsing uses the nearest scoped lang attribute, or else a locale
 * inferred once from the points widget's fraction markup. Call the functions only after the whole
 * script has run, since compactFields and readWidgetLocale read totalLabels, a const declared near
 * the end.
 */
namespace MakerWorldMonitor;

/// <summary>
/// The readers reject rather than guess. Several matches must agree, and adjacent digit text nodes,
/// extra tokens or grouping that breaks the locale all yield null. privatePointRead also refuses
/// negative amounts, a missing total, a paired card lacking either half, and a total that is not
/// regular plus exclusive. For example, localizedAmount('1.234,5','de-DE') formats 1234567.8 to get
/// decimal ',' and group '.', and its last two integer groups set primary and secondary size 3.
/// Chunks '1' and '234' pass, so it returns '1234.5'. With 'en-US' the text splits on '.' into '1'
/// and '234,5' and fails.
/// </summary>
internal static class PointDom
{
    /// <summary>
    /// canonicalAmount keeps a value only if it fits System.Decimal: at most 28 fraction digits, 30
    /// digits in all, and a coefficient no larger than 2^96−1. It strips leading zeros and trailing
    /// fraction zeros, so '-00.50' becomes '-0.5' and '-0.0' becomes '0'. The sum check pads each
    /// fraction to 28 digits as a BigInt, so '10.5' equals '4.25' plus '6.25' exactly.
    /// readWidgetLocale uses the declared lang when its decimal matches the widget's separator,
    /// otherwise en-US for '.' and de-DE for ','. Disagreeing witnesses give null, which leaves
    /// only ungrouped whole numbers parsable.
    /// </summary>
    internal const string Script = """
    // These values come from the private page. The Windows UI language is unrelated.
    const supportedLocale = lang => {
      try { return lang && Intl.NumberFormat.supportedLocalesOf([lang]).length ? lang : null; }
      catch { return null; }
    };
    const onPrivatePoints=()=>location.origin==='https://makerworld.com' &&
      /^\/(?:[a-z]{2}(?:-[a-z]{2})?\/)?points\/?$/i.test(location.pathname);
    // The private cards use translations from this document. Keep currency, number
    // conventions and account identity independent of the site's text language.
    const pointLabels=(()=>{
      if(!onPrivatePoints()) return {};
      try {
        const data=window.__NEXT_DATA__ || JSON.parse(document.getElementById('__NEXT_DATA__')?.textContent||'{}');
        const locale=window.next?.router?.locale || data.locale;
        return data.props?.pageProps?._nextI18Next?.initialI18nStore?.[locale]?.common?.points || {};
      } catch { return {}; }
    })();
    const sourceCaption=s=>typeof s==='string' && s.trim().length>0 && s.length<=100 && !/[|<>]/.test(s) ? s.trim() : '';
    const normalizeCaption=s=>s.trim().replace(/\s+/g,' ').toLowerCase();
    const renderedField=e=>!!e.getClientRects().length && getComputedStyle(e).visibility!=='hidden' &&
      !e.closest('[hidden],[aria-hidden=true],table');
    let pairedFields;
    const compactFields=()=>{
      if(pairedFields!==undefined)return pairedFields;
      pairedFields=[];
      if(!onPrivatePoints())return pairedFields;
      const names=new Set(totalLabels.split('|').map(normalizeCaption));
      for(const label of document.querySelectorAll('div,span,p,dt')){
        if(label.childElementCount || !names.has(normalizeCaption(label.textContent)) || !renderedField(label))continue;
        const card=label.parentElement, container=card?.parentElement;
        if(!container || container.matches('main,body,html'))continue;
        for(const group of container.children){
          if(group===card || group.children.length!==2 || !renderedField(group))continue;
          const fields={};
          for(const part of group.children){
            if(part.children.length!==2 || !renderedField(part) || part.querySelector('a,button,input,form'))continue;
            const [value,caption]=part.children;
            if(!renderedField(caption)||!renderedField(value))continue;
            const key=normalizeCaption(caption.innerText);
            if(key && (key==='regular'||key===normalizeCaption(sourceCaption(pointLabels.regular))))fields.regular=value;
            if(key && (key==='exclusive'||key===normalizeCaption(sourceCaption(pointLabels.exclusive))))fields.exclusive=value;
          }
          if(fields.regular||fields.exclusive)pairedFields.push(fields);
        }
      }
      return pairedFields;
    };
    // The private points widget can render its own numeric format inside a page
    // with a different language. Its <em> contains the printed decimal separator
    // and fraction; the preceding text node is the integer, including grouping.
    // Bind this evidence to the Total Points card, never to transaction descriptions.
    let widgetLocale;
    const readWidgetLocale = (witnessOnly=false) => {
      const declared=supportedLocale(document.documentElement.lang);
      if(!onPrivatePoints()) return witnessOnly ? null : declared;
      const totalNames=new Set(totalLabels.split('|').map(normalizeCaption));
      const components=compactFields().filter(p=>p.regular&&p.exclusive).flatMap(p=>[p.regular,p.exclusive]);
      const conventions=new Set();
      for(const em of document.querySelectorAll('em')) {
        if(!em.getClientRects().length || em.closest('table,footer,nav,[hidden],[aria-hidden=true]')) continue;
        const fraction=/^([.,])\d+$/.exec(em.textContent.trim());
        const span=em.parentElement;
        if(!fraction || !span || span.children.length!==1) continue;
        const parts=[...span.childNodes].filter(n=>n.nodeType===1 || (n.nodeType===3 && n.textContent.trim()));
        if(parts.length!==2 || parts[1]!==em || parts[0].nodeType!==3) continue;
        const integer=parts[0].textContent.trim();
        if(!/^\d[\d.,'\u2019 \u00a0\u202f\u2009]*$/.test(integer)) continue;
        let labelled=components.some(c=>c.contains(span));
        for(let value=span,depth=0;value.parentElement && depth<3;depth++,value=value.parentElement) {
          const siblings=[...value.parentElement.children].filter(n=>n!==value && n.getClientRects().length);
          if(siblings.some(n=>totalNames.has(normalizeCaption(n.textContent)))) {labelled=true;break;}
          if(value.parentElement.children.length!==1) break;
        }
        if(!labelled) continue;
        const declaredDecimal=declared && new Intl.NumberFormat(declared).formatToParts(1.1).find(x=>x.type==='decimal')?.value;
        const grammar=declaredDecimal===fraction[1]?declared:(fraction[1]==='.'?'en-US':'de-DE');
        // Validate grouping and decimal together; a conflicting witness invalidates the read.
        conventions.add(localizedAmount(integer+fraction[0],grammar)===null?null:grammar);
      }
      if(!conventions.size)return witnessOnly ? null : declared;
      return conventions.size===1?[...conventions][0]:null;
    };
    const amountLocale = node => {
      const scoped=node?.closest?.('[lang]');
      if(scoped && scoped!==document.documentElement) return supportedLocale(scoped.lang);
      if(widgetLocale===undefined) widgetLocale=readWidgetLocale();
      return widgetLocale;
    };
    const canonicalAmount = raw => {
      const match = /^([+-]?)(\d+)(?:\.(\d+))?$/.exec(raw);
      if (!match) return null;
      const whole = match[2].replace(/^0+(?=\d)/,'');
      const frac = (match[3] || '').replace(/0+$/,'');
      // System.Decimal has a 96-bit coefficient and a scale of 0..28.
      if (frac.length > 28 || whole.length + frac.length > 30 ||
          BigInt(whole + frac) > 79228162514264337593543950335n) return null;
      return (match[1] === '-' && (whole !== '0' || frac) ? '-' : '') + whole + (frac ? '.' + frac : '');
    };
    const localizedAmount = (raw, locale) => {
      let s = String(raw ?? '').trim().replace(/\u2212/g,'-');
      const sign = /^[+-]/.test(s) ? s[0] : '';
      if (sign) s = s.slice(1).trimStart();
      if (/^\d+$/.test(s)) return canonicalAmount(sign+s);
      if (!locale) return null;
      const nf = new Intl.NumberFormat(locale,{useGrouping:true});
      const parts = nf.formatToParts(1234567.8);
      const decimal = parts.find(p=>p.type==='decimal')?.value;
      const grouping = parts.find(p=>p.type==='group')?.value;
      if (!decimal || !grouping) return null;
      const groups = parts.filter(p=>p.type==='integer').map(p=>p.value.length);
      const primary = groups.at(-1), secondary = groups.at(-2);
      const sides=s.split(decimal);
      if (sides.length>2 || (sides.length===2 && !/^\d+$/.test(sides[1]))) return null;
      const integer=sides[0].replace(/[\u00a0\u2009\u202f]/g,' ');
      const group=grouping.replace(/[\u00a0\u2009\u202f]/g,' ');
      const chunks=integer.split(group);
      if (chunks.some(c=>!/^\d+$/.test(c))) return null;
      if (chunks.length>1 && (chunks[0].length>secondary || chunks.at(-1).length!==primary ||
           chunks.slice(1,-1).some(c=>c.length!==secondary))) return null;
      return canonicalAmount(sign+chunks.join('')+(sides.length===2?'.'+sides[1]:''));
    };
    const readAmount = (el, cash=false) => {
      if (!el) return null;
      const machine = [...(el.matches('data[value],[data-value],[content][itemprop]')?[el]:[]),
        ...el.querySelectorAll('data[value],[data-value],[content][itemprop]')];
      const unique = values => values.length && values.every(v=>v!==null && v===values[0]) ? values[0] : null;
      if (machine.length) return unique(machine.map(n=>canonicalAmount(n.getAttribute('data-value')??n.getAttribute('value')??n.getAttribute('content'))));
      const whole=el.querySelector('[data-integer]'), fraction=el.querySelector('[data-fraction]');
      const locale=amountLocale(el);
      if (whole && fraction) {
        const integer=localizedAmount(whole.textContent,locale);
        const tail=fraction.textContent.trim();
        if (!integer || integer.includes('.') || !/^\d+$/.test(tail)) return null;
        const prefix=integer==='0' && /^[-−]/.test(whole.textContent.trim()) ? '-0' : integer;
        return canonicalAmount(prefix+'.'+tail);
      }
      const walker=document.createTreeWalker(el,NodeFilter.SHOW_TEXT);
      let source='',node;
      while((node=walker.nextNode())){
        if (/\d$/.test(source) && /^\d/.test(node.nodeValue)) return null;
        source+=node.nodeValue;
      }
      let s=source.trim();
      if (cash) s=s.replace(/^(?:US\$|USD|\$)\s*|\s*(?:USD|US\$|\$)$/gi,'').trim();
      // A percent, approximation, abbreviation or an extra token invalidates the whole value.
      return localizedAmount(s,locale);
    };
    const findAmount = (field,labels,cash=false) => {
      const unique=vals=>vals.length && vals.every(v=>v!==null && v===vals[0]) ? vals[0] : null;
      const visible=e=>e.getClientRects().length && getComputedStyle(e).visibility!=='hidden' && !e.closest('[hidden],[aria-hidden="true"],table');
      const explicit=[...document.querySelectorAll('[itemprop="'+field+'"],[data-field="'+field+'"]')].filter(visible);
      if(explicit.length) return {present:true,value:unique(explicit.map(el=>readAmount(el,cash)))};
      const norm=t=>t.trim().replace(/\s+/g,' ').replace(/[:：]$/,'').toLowerCase();
      const labelsSet=new Set(labels.split('|').map(norm));
      const nodes=[...document.querySelectorAll('span,p,strong,div,dt,td,label,h1,h2,h3,h4,b,small')].filter(el=>
        visible(el) && el.childElementCount<5 && labelsSet.has(norm(el.textContent)) &&
        ![...el.children].some(child=>labelsSet.has(norm(child.textContent))));
      const values=nodes.map(label=>{
        for(let el=label,depth=0;el?.parentElement && depth<3;depth++,el=el.parentElement){
          const parent=el.parentElement;
          if(parent.matches('body,html,main') || !labelsSet.has(norm(el.textContent))) break;
          const numbers=[...parent.children].filter(e=>e!==el && visible(e) && /[0-9]/.test(e.textContent) && !e.matches('script,style'));
          const direct=[...parent.childNodes].filter(n=>n.nodeType===3 && /\d/.test(n.textContent));
          if(numbers.length===1 && direct.length===0) return readAmount(numbers[0],cash);
          if(!numbers.length && direct.length===1) {
            let val=direct[0].textContent.trim();
            if (cash) val=val.replace(/^(?:US\$|USD|\$)\s*|\s*(?:USD|US\$|\$)$/gi,'');
            return localizedAmount(val,amountLocale(parent));
          }
          if(numbers.length || direct.length) break;
        }
        return null;
      });
      if(nodes.length) return {present:true,value:unique(values)};
      // Some layouts put a label and its amount in one leaf, in either order.
      const inline=[];
      for(const e of document.querySelectorAll('div,span,p,section,dd,strong,h3')){
        if(!visible(e) || e.children.length || e.textContent.length>115) continue;
        const text=e.textContent.trim(), lower=text.toLowerCase();
        for(const label of labelsSet){
          let raw;
          if(lower.startsWith(label) && /^[\s:：]/.test(text.slice(label.length))) raw=text.slice(label.length).replace(/^[\s:：]+/,'');
          else if(lower.endsWith(label) && /\s$/.test(text.slice(0,-label.length))) raw=text.slice(0,-label.length).trim();
          else continue;
          if(cash) raw=raw.replace(/^(?:US\$|USD|\$)\s*|\s*(?:USD|US\$|\$)$/gi,'').trim();
          inline.push(localizedAmount(raw,amountLocale(e)));
          break;
        }
      }
      return {present:inline.length>0,value:unique(inline)};
    };
    const legacyTotalLabels='Total Points|Gesamtpunkte|Łączna liczba punktów|Suma punktów|Points totaux|Puntos totales|Punti totali|Totaal aantal punten|Totalt antal poäng|Összes pont|Total de pontos|Всего баллов|合計ポイント|총 포인트|总积分|總積分|Celkový počet bodů|Усього балів|Σύνολο πόντων|Total puncte|คะแนนทั้งหมด|Toplam puan|Tổng điểm|Total poin';
    const totalLabels=[legacyTotalLabels,sourceCaption(pointLabels.total_points)].filter(Boolean).join('|');
    const regularLabels='Regular Points|Reguläre Punkte|Zwykłe punkty|Punkty zwykłe|Points ordinaires|Puntos regulares|Punti regolari|Reguliere punten|Ordinarie poäng|Normál pontok|Pontos regulares|Обычные баллы|通常ポイント|일반 포인트|普通积分|普通積分|Běžné body|Звичайні бали|Κανονικοί πόντοι|Puncte obișnuite|คะแนนปกติ|Normal puanlar|Điểm thường|Poin reguler';
    const exclusiveLabels='Exclusive Points|Exklusive Punkte|Punkty ekskluzywne|Points exclusifs|Puntos exclusivos|Punti esclusivi|Exclusieve punten|Exklusiva poäng|Exkluzív pontok|Pontos exclusivos|Эксклюзивные баллы|限定ポイント|독점 포인트|专属积分|專屬積分|Exkluzivní body|Ексклюзивні бали|Αποκλειστικοί πόντοι|Puncte exclusive|คะแนนพิเศษ|Özel puanlar|Điểm độc quyền|Poin eksklusif';
    const cashLabels='Exclusive Cash|Cash|Geld|Money|Gotówka|Saldo środków|Espèces|Efectivo|Contanti|Dinheiro';
    const privatePointRead=()=>{
      const total=findAmount('totalPoints',totalLabels), regular=findAmount('regularPoints',regularLabels), exclusive=findAmount('exclusivePoints',exclusiveLabels);
      for(const pair of compactFields()){
        if(!pair.regular||!pair.exclusive)return null;
        for(const [field,el] of [[regular,pair.regular],[exclusive,pair.exclusive]]){
          const value=readAmount(el);
          if(value===null || (field.present && field.value!==value))return null;
          field.present=true;field.value=value;
        }
      }
      if (!total.present || total.value===null || [total,regular,exclusive].some(f=>f.present && (f.value===null || f.value.startsWith('-')))) return null;
      if(regular.present && exclusive.present) {
        const scaled=s=>{const [w,f='']=s.split('.');return BigInt(w+f.padEnd(28,'0'));};
        if(scaled(total.value)!==scaled(regular.value)+scaled(exclusive.value))return null;
      }
      return {totalPoints:total.value,regularPoints:regular.value,exclusivePoints:exclusive.value};
    };
    """;
}

/*
 * Translates the Portuguese interface text into Spanish, either one string at a time through T or
 * whole XAML markup through Traduzir, using one static Portuguese-to-Spanish dictionary. Both
 * entry points first check Atual, and any language value other than exactly "es" returns the input
 * unchanged. Traduzir runs three regex passes, over single-quoted attributes, double-quoted
 * attributes and element text, and sends each match through Tr. Tr unescapes the XML entities,
 * trims the result, looks it up and writes back the Spanish text after Ui.Esc, or the raw text
 * when there is no match. The only shared state is the static regexes and the dictionary, built
 * once when the class is first used and never written afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BriveVo
{
    /// <summary>
    /// Tradução da interface (PT -> ES). A interface é escrita em português em XAML e no
    /// código; aqui tem um dicionário único. Com o idioma "pt" (padrão) nada é alterado.
    /// </summary>
    internal static class Idioma
    {
        /// <summary>
        /// The "idioma" setting is read through Config.Ler on every access, with "pt" as the
        /// fallback argument, and nothing is cached here. A language change therefore applies to
        /// the next call of T or Traduzir. The comparisons against "es" are exact and
        /// case-sensitive, so "ES" or "en" leaves the text in Portuguese.
        /// </summary>
        public static string Atual { get { return Config.Ler("idioma", "pt"); } }

        /// <summary>Traduz um texto avulso (uso em código quando quiser).</summary>
        public static string T(string pt)
        {
            // A null input is returned as null whatever the language. Checking the language before
            // touching the dictionary means the "pt" default never pays for a lookup.
            if (pt == null || Atual != "es") return pt;
            // The lookup uses the trimmed text, but a miss returns the original untrimmed string.
            // A hit returns the bare Spanish value, so T("  Fechar ") gives "Cerrar" without the
            // spaces. Unlike Tr, no entity decoding or escaping happens here, so the caller must
            // pass plain text.
            string v; return mapa.TryGetValue(pt.Trim(), out v) ? v : pt;
        }

        /// <summary>
        /// Matches Text, Content, ToolTip or Header followed by a single-quoted value. Group 1
        /// keeps the attribute name so the replacement can write it back. The value cannot contain
        /// a single quote, which ends the match.
        /// </summary>
        static readonly Regex reAttr = new Regex("(Text|Content|ToolTip|Header)='([^']*)'");
        /// <summary>
        /// The same four attribute names with double-quoted values. This is a separate pattern so
        /// each replacement rebuilds the attribute with the quote character it was written with.
        /// </summary>
        static readonly Regex reAttrD = new Regex("(Text|Content|ToolTip|Header)=\"([^\"]*)\"");
        /// <summary>
        /// Captures any run of characters between a '&gt;' and the next '&lt;', which is element
        /// content. It also captures the whitespace and line breaks between tags, and Tr leaves
        /// those unchanged because they trim to an empty string.
        /// </summary>
        static readonly Regex reTexto = new Regex(">([^<>]+)<");
        /// <summary>
        /// Static fields are initialized in textual order when the class is first used, so the
        /// dictionary is built exactly once. If the initializer in Es throws, for example on a
        /// duplicated key, every later use of the class fails with a type-initialization error.
        /// </summary>
        static readonly Dictionary<string, string> mapa = Es();

        /// <summary>XAML -> XAML com os textos visíveis em espanhol (texto, ToolTip, cabeçalho).</summary>
        public static string Traduzir(string xaml)
        {
            // The early return skips all three regex passes for Portuguese, so the markup comes
            // back as the very same string instance. A null or empty input also comes back as it
            // was.
            if (Atual != "es" || string.IsNullOrEmpty(xaml)) return xaml;
            // Each attribute is rebuilt as name, single quote, translated or original value,
            // single quote. Only the value changes, and everything outside the match is kept as it
            // was.
            xaml = reAttr.Replace(xaml, m => m.Groups[1].Value + "='" + Tr(m.Groups[2].Value) + "'");
            // This pass runs over the output of the single-quote pass. It only ever rewrites
            // values inside double quotes, using the same rebuild rule.
            xaml = reAttrD.Replace(xaml, m => m.Groups[1].Value + "=\"" + Tr(m.Groups[2].Value) + "\"");
            // Runs last, over markup whose attributes are already done. It only rewrites text
            // between '>' and '<'. For example, ">\n    Fechar\n  <" becomes ">Cerrar<" when the
            // language is Spanish, and the surrounding indentation inside that span is dropped.
            xaml = reTexto.Replace(xaml, m => ">" + Tr(m.Groups[1].Value) + "<");
            // The result is a new markup string. The caller still has to parse it, and this class
            // does not check that the text is well formed.
            return xaml;
        }

        /// <summary>
        /// Works on text exactly as it appears in the markup, still entity-escaped. It translates
        /// only whole values: a value that merely contains a dictionary key is left untouched.
        /// </summary>
        static string Tr(string bruto)
        {
            // Example: Text="&quot;Igual ao Corel&quot; segue o tema…" unescapes to the key that
            // starts with "\"Igual ao Corel\"", so it matches. Trimming lets indented element text
            // match too.
            string pt = Desesc(bruto).Trim();
            // Holds the Spanish text when the lookup succeeds.
            string es;
            // The Length check keeps whitespace-only spans, such as indentation between tags, out
            // of the lookup, so they come back unchanged. On a hit the Spanish text goes through
            // Ui.Esc before returning into the markup. On a miss the raw input is returned, so its
            // original escaping and surrounding whitespace are kept.
            return (pt.Length > 0 && mapa.TryGetValue(pt, out es)) ? Ui.Esc(es) : bruto;
        }

        /// <summary>
        /// A null input becomes an empty string, so Tr never has to handle null. Only these five
        /// named entities are decoded. Numeric references such as "&amp;#10;" stay as written, so
        /// text containing them will not match a key.
        /// </summary>
        static string Desesc(string s)
        {
            // "&amp;" is replaced last on purpose. "&amp;lt;" becomes "&lt;", which is the literal
            // text the markup meant, and not "<". Doing it first would decode that twice.
            return (s ?? "").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"")
                .Replace("&apos;", "'").Replace("&amp;", "&");
        }

        /// <summary>
        /// Keys must be the visible Portuguese text exactly as it reads after unescaping and
        /// trimming, including accents, final punctuation and quotes. Lookups are whole-string, so
        /// a fragment key such as "Cor aplicada em" only matches when that fragment is passed on
        /// its own. Entries that map a word to itself, such as "Recursos", still count as hits, so
        /// their text is passed through Ui.Esc.
        /// </summary>
        static Dictionary<string, string> Es()
        {
            // The dictionary uses the default string comparer, which is ordinal and
            // case-sensitive, so "TAMANHO" and "Tamanho" are separate entries and each needs its
            // own key. The collection initializer calls Add for every pair, so a key written twice
            // throws during class initialization instead of one value overriding the other.
            return new Dictionary<string, string>
            {
                // home
                {"Design e criação","Diseño y creación"},{"Preparar para impressão","Preparar para impresión"},
                {"Recursos","Recursos"},{"Sua biblioteca","Tu biblioteca"},{"compras no site","compras en el sitio"},
                {"Trocar cores","Cambiar colores"},{"Vetorize","Vectorizar"},{"Corte/Sangria","Corte/Sangrado"},
                {"Tanque","Tanque"},{"Impressão","Impresión"},{"Custo Fit","Costo Fit"},{"Replica fit","Réplica fit"},{"Prova de cor","Prueba de color"},
                {"Moldes","Moldes"},{"Mockups","Mockups"},{"Designs","Diseños"},{"Faixas","Franjas"},
                {"troca ou permuta as cores do desenho","cambia o intercambia los colores del dibujo"},
                {"passa a arte de uma peça para o molde vazio","pasa el arte de una pieza al molde vacío"},
                {"transforma imagem em pontos de retícula","convierte la imagen en puntos de trama"},
                {"melhora e vetoriza imagens","mejora y vectoriza imágenes"},
                {"coleção de logos para inserir no desenho","colección de logos para insertar en el dibujo"},
                {"números de corrida com estilos salvos","números de carrera con estilos guardados"},
                {"cria a linha de corte (CutContour) e a sangria","crea la línea de corte (CutContour) y el sangrado"},
                {"cortes em trama ou círculos e sangria da peça do tanque","cortes en trama o círculos y sangrado de la pieza del tanque"},
                {"encaixa as peças e prepara a folha de impressão (abre em janela)","acomoda las piezas y prepara la hoja de impresión (abre en ventana)"},
                {"aplica a arte dos moldes no mockup da moto","aplica el arte de los moldes en el mockup de la moto"},
                {"mede as peças e monta o orçamento","mide las piezas y arma el presupuesto"},
                {"gera a prova de cor das paletas abertas","genera la prueba de color de las paletas abiertas"},
                {"gera um QR Code no desenho","genera un QR Code en el dibujo"},
                {"seus moldes comprados no site","tus moldes comprados en el sitio"},
                {"seus mockups comprados no site","tus mockups comprados en el sitio"},
                {"seus designs comprados no site","tus diseños comprados en el sitio"},
                {"suas faixas compradas no site","tus franjas compradas en el sitio"},
                {"Ao abrir, o plugin baixa a versão nova.","Al abrir, el plugin descarga la nueva versión."},
                // janelas gerais
                {"Configurações","Configuración"},{"EM BREVE","PRÓXIMAMENTE"},{"Fechar","Cerrar"},{"Fechar aviso","Cerrar aviso"},
                {"Licença do BriveVo","Licencia de BriveVo"},{"Minha conta DalsaLio","Mi cuenta DalsaLio"},
                {"Não avisar mais destes","No avisar más de estos"},{"Voltar","Volver"},{"Ver planos","Ver planes"},
                {"Ativar licença","Activar licencia"},{"Verificar","Verificar"},{"Entrar","Entrar"},{"Sair","Salir"},
                {"Geral","General"},{"Aparência","Apariencia"},{"Licença","Licencia"},{"Sobre","Acerca de"},{"Idioma","Idioma"},
                {"Português","Portugués"},{"Inglês","Inglés"},{"Espanhol","Español"},
                {"Preferências","Preferencias"},{"Animações do painel","Animaciones del panel"},
                {"Pastas","Carpetas"},{"Biblioteca","Biblioteca"},{"Moldes baixados","Moldes descargados"},
                {"Registros (logs)","Registros (logs)"},{"para enviar ao suporte","para enviar al soporte"},
                {"Pasta do plugin","Carpeta del plugin"},{"arquivos do BriveVo","archivos de BriveVo"},
                {"Restaurar","Restaurar"},{"Restaurar padrões","Restaurar valores"},
                {"Volta o plugin ao estado de fábrica (tema, cores, ordem das ferramentas, atalhos) sem mexer na sua biblioteca.",
                 "Devuelve el plugin al estado de fábrica (tema, colores, orden de las herramientas, atajos) sin tocar tu biblioteca."},
                {"Avançado","Avanzado"},{"Client ID do login","Client ID del login"},{"(Headless Settings do site)","(Headless Settings del sitio)"},
                {"Endereço do site","Dirección del sitio"},{"Login com o visual do site","Login con el aspecto del sitio"},
                {"Salvar","Guardar"},{"Abrir","Abrir"},
                {"Tema","Tema"},{"Corel","Corel"},{"Escuro","Oscuro"},{"Médio","Medio"},{"Claro","Claro"},{"Preto","Negro"},
                {"Personalizar cores","Personalizar colores"},{"Cor de destaque","Color de acento"},{"Laranja","Naranja"},
                {"Cor de fundo","Color de fondo"},{"Aplicar tema","Aplicar tema"},
                {"\"Igual ao Corel\" segue o tema do Windows. As cores sempre mantêm contraste pra o texto ficar legível, e o tema é aplicado na hora.",
                 "\"Igual a Corel\" sigue el tema de Windows. Los colores siempre mantienen contraste para que el texto sea legible, y el tema se aplica al instante."},
                {"Contraste bom — o destaque aparece bem sobre o fundo.","Buen contraste — el acento se ve bien sobre el fondo."},
                {"Contraste baixo — o destaque quase some no fundo. Escolha cores mais diferentes.",
                 "Contraste bajo — el acento casi desaparece en el fondo. Elige colores más distintos."},
                {"Restaurar padrão","Restaurar valor"},
                {"Padrão restaurado.","Valor restaurado."},
                {"Ao escolher um tema ou cor você já vê a prévia; clique em \"Aplicar tema\" pra fixar. \"Igual ao Corel\" segue o tema do Windows (pra bater igual ao seu Corel, escolha Claro/Médio/Escuro/Preto). As cores sempre mantêm contraste pra o texto ficar legível.",
                 "Al elegir un tema o color ya ves la vista previa; haz clic en \"Aplicar tema\" para fijarlo. \"Igual a Corel\" sigue el tema de Windows (para que coincida con tu Corel, elige Claro/Medio/Oscuro/Negro). Los colores siempre mantienen contraste para que el texto sea legible."},
                {"Desativar aqui","Desactivar aquí"},{"Verificar atualizações","Buscar actualizaciones"},
                {"Site","Sitio"},{"Tutoriais","Tutoriales"},{"Suporte","Soporte"},{"Reportar um problema","Reportar un problema"},
                {"Plano:","Plan:"},{"Versão instalada:","Versión instalada:"},{"Computador:","Computadora:"},
                {"Inglês em breve.","Inglés próximamente."},{"Espanhol em breve.","Español próximamente."},
                {"Modo suporte ligado até fechar o CorelDRAW.","Modo soporte activado hasta cerrar CorelDRAW."},
                {"Tema aplicado.","Tema aplicado."},{"Padrões restaurados.","Valores restaurados."},
                {"Licença desativada neste computador.","Licencia desactivada en esta computadora."},
                {"Procurando atualização…","Buscando actualización…"},{"Configurações salvas.","Configuración guardada."},
                {"Voltar o tema e as preferências ao padrão de fábrica?","¿Volver el tema y las preferencias al valor de fábrica?"},
                {"Desativar","Desactivar"},
                {"Desativar a licença neste computador? Você poderá ativar de novo depois.",
                 "¿Desactivar la licencia en esta computadora? Podrás activarla de nuevo después."},
                {"Entendi","Entendido"},{"Cancelar","Cancelar"},
                {"(em breve)","(próximamente)"},{"(em teste)","(en prueba)"},
                {"usa arquivos comprados no site","usa archivos comprados en el sitio"},
                {"Licença Vitalícia","Licencia Vitalicia"},{"Seu teste grátis acabou","Tu prueba gratis terminó"},
                {"Seu plano venceu","Tu plan venció"},{"Atualizar","Actualizar"},
                {"Tempo","Tiempo"},{"Reto","Recto"},{"Arredondado","Redondeado"},
                // impressão
                {"Logo","Logo"},{"Mini Plate","Mini Plate"},{"Logos e mini plates","Logos y mini plates"},
                {"Sobras","Sobrantes"},{"Cartela","Plancha"},{"Cartela com cor de fundo","Plancha con color de fondo"},
                {"Fundo","Fondo"},{"Corte","Corte"},{"Sangria","Sangrado"},{"Tamanho","Tamaño"},
                {"Tamanho, giro e repetição","Tamaño, giro y repetición"},{"Entre peças","Entre piezas"},
                {"Cantos arredondados","Esquinas redondeadas"},{"Ocultar linhas guia","Ocultar líneas guía"},
                {"Preencher sobras","Rellenar sobrantes"},{"Usar seleção","Usar selección"},{"Nova seleção","Nueva selección"},
                {"Parar","Parar"},{"Abrir janela","Abrir ventana"},{"Abrir no CorelDRAW","Abrir en CorelDRAW"},
                {"A Impressão abre numa janela.","La Impresión abre en una ventana."},
                {"Ler de novo as peças selecionadas no CorelDRAW","Leer de nuevo las piezas seleccionadas en CorelDRAW"},
                {"Tamanhos salvos (largura × altura)","Tamaños guardados (ancho × alto)"},
                {"Roda do mouse: zoom · arrastar: mover · duplo clique: ver tudo","Rueda del mouse: zoom · arrastrar: mover · doble clic: ver todo"},
                {"Digite a largura da cartela antes de salvar.","Escribe el ancho de la plancha antes de guardar."},
                {"Informe a largura do material.","Indica el ancho del material."},{"Encaixe antes de aplicar.","Acomoda antes de aplicar."},
                {"Encaixe apagado.","Acomodo borrado."},{"Encaixe as peças primeiro; depois preencha as sobras.","Acomoda las piezas primero; después rellena los sobrantes."},
                {"Erro no encaixe:","Error en el acomodo:"},{"Espere o encaixe terminar ou clique em PARAR.","Espera a que termine el acomodo o haz clic en PARAR."},
                {"Escolha na lista o tamanho que quer tirar.","Elige en la lista el tamaño que quieres quitar."},
                {"Marque ao menos uma peça.","Marca al menos una pieza."},{"Nenhuma peça","Ninguna pieza"},
                {"Nenhum encaixe salvo. Depois de encaixar, clique em SALVAR.","Ningún acomodo guardado. Después de acomodar, haz clic en GUARDAR."},
                {"Nenhuma peça da seleção bate com esse encaixe.","Ninguna pieza de la selección coincide con ese acomodo."},
                {"Não achei linha de corte na seleção.","No encontré línea de corte en la selección."},
                {"Não consegui gerar o mini:","No pude generar el mini:"},
                {"Não consegui montar o contorno do mini.","No pude armar el contorno del mini."},
                {"Não consegui preencher as sobras.","No pude rellenar los sobrantes."},
                {"Não coube: diminua o logo ou o espaço entre logos","No cupo: reduce el logo o el espacio entre logos"},
                {"O tamanho do mini precisa ser maior que a sangria dos dois lados.","El tamaño del mini debe ser mayor que el sangrado de los dos lados."},
                {"Selecione as peças no CorelDRAW antes de abrir um encaixe.","Selecciona las piezas en CorelDRAW antes de abrir un acomodo."},
                {"Selecione as peças no CorelDRAW e clique em Atualizar.","Selecciona las piezas en CorelDRAW y haz clic en Actualizar."},
                {"Selecione no CorelDRAW as peças do mini (sangria, linha de corte e guias).","Selecciona en CorelDRAW las piezas del mini (sangrado, línea de corte y guías)."},
                {"Selecione os logos no CorelDRAW (cada grupo é um logo).","Selecciona los logos en CorelDRAW (cada grupo es un logo)."},
                {"Selecione os logos ou as peças do mini no CorelDRAW e clique em Usar seleção.","Selecciona los logos o las piezas del mini en CorelDRAW y haz clic en Usar selección."},
                {"Tamanho dos logos muito pequeno.","Tamaño de los logos muy pequeño."},
                {"Volte para a página da arte original para analisar as peças.","Vuelve a la página del arte original para analizar las piezas."},
                {"Ver na loja","Ver en la tienda"},{"Comprar na loja DalsaLio","Comprar en la tienda DalsaLio"},
                {"Clique duplo abre no CorelDRAW","Doble clic abre en CorelDRAW"},
                {"Entre com sua conta DalsaLio","Entra con tu cuenta DalsaLio"},
                {"Seus arquivos comprados e os grátis aparecem aqui.","Tus archivos comprados y los gratis aparecen aquí."},
                {"Você ainda não tem itens aqui","Aún no tienes elementos aquí"},{"Branco","Blanco"},{"Cor:","Color:"},
                {"Nenhum logo com esse filtro.","Ningún logo con ese filtro."},
                {"Miniaturas menores","Miniaturas más pequeñas"},{"Miniaturas maiores","Miniaturas más grandes"},
                {"A nova cor é igual à cor atual.","El nuevo color es igual al color actual."},
                {"COR ATUAL","COLOR ACTUAL"},{"NOVA COR","NUEVO COLOR"},{"TROCAR CORES","CAMBIAR COLORES"},
                {"Cores","Colores"},{"Cores encontradas","Colores encontrados"},{"Cor","Color"},
                {"Clique em NOVA COR e escolha a cor na paleta do CorelDRAW.","Haz clic en NUEVO COLOR y elige el color en la paleta de CorelDRAW."},
                {"Clique primeiro numa cor da lista (a cor que vai ser trocada).","Haz clic primero en un color de la lista (el color que se va a cambiar)."},
                {"Clique primeiro numa cor da lista.","Haz clic primero en un color de la lista."},
                {"Cor que vai ser trocada (escolha na lista)","Color que se va a cambiar (elige en la lista)"},
                {"Cor escolhida.","Color elegido."},{"Cor aplicada em","Color aplicado en"},
                {"Escolha a cor atual na lista.","Elige el color actual en la lista."},
                {"Escolha na lista","Elige en la lista"},{"Ler cores de novo","Leer colores de nuevo"},
                {"Identificando cores do projeto…","Identificando colores del proyecto…"},
                {"Opções","Opciones"},{"Automático","Automático"},
                {"Defina a origem: selecione a peça com a arte e clique em Usar seleção.","Define el origen: selecciona la pieza con el arte y haz clic en Usar selección."},
                {"Defina o destino: selecione o molde vazio e clique em Usar seleção.","Define el destino: selecciona el molde vacío y haz clic en Usar selección."},
                {"Origem e destino são a mesma peça.","El origen y el destino son la misma pieza."},
                {"Origem não encontrada. Marque de novo.","Origen no encontrado. Márcalo de nuevo."},
                {"Destino não encontrado. Marque de novo.","Destino no encontrado. Márcalo de nuevo."},
                {"Sem arte na origem.","Sin arte en el origen."},{"Arte aplicada em","Arte aplicado en"},
                {"Réplica confirmada.","Réplica confirmada."},{"Réplica removida.","Réplica eliminada."},
                {"Não achei as peças com arte (PowerClip ou forma preenchida).","No encontré las piezas con arte (PowerClip o forma rellena)."},
                {"Ler seleção","Leer selección"},{"Refazer","Rehacer"},{"Replicar","Replicar"},
                {"Aplicar no mockup","Aplicar en el mockup"},
                {"Defina os moldes com a arte e o mockup (Usar seleção).","Define los moldes con el arte y el mockup (Usar selección)."},
                {"Nenhum molde do mockup combinou com as peças.","Ningún molde del mockup coincidió con las piezas."},
                {"Não achei moldes fechados no mockup.","No encontré moldes cerrados en el mockup."},
                {"Aplicar na seleção","Aplicar en la selección"},
                {"Ative a linha de corte ou a sangria.","Activa la línea de corte o el sangrado."},
                {"Cor e espessura aplicadas em","Color y grosor aplicados en"},
                {"Linha guia aplicada em","Línea guía aplicada en"},
                {"Não consegui aplicar a linha guia na seleção.","No pude aplicar la línea guía en la selección."},
                {"Não consegui criar a linha de corte dessa peça.","No pude crear la línea de corte de esa pieza."},
                {"Nenhuma linha de corte ou sangria do BriveVo encontrada.","No se encontró ninguna línea de corte o sangrado de BriveVo."},
                {"Selecione as peças.","Selecciona las piezas."},{"Selecione a linha ou as linhas.","Selecciona la línea o las líneas."},
                {"Peças","Piezas"},{"Aplicar cortes","Aplicar cortes"},
                {"A peça é pequena demais para a trama com essa margem.","La pieza es demasiado pequeña para la trama con ese margen."},
                {"A peça é pequena demais para os furos com essa margem.","La pieza es demasiado pequeña para los agujeros con ese margen."},
                {"Adicionar corte e sangria","Agregar corte y sangrado"},{"Cortes do tanque removidos.","Cortes del tanque eliminados."},
                {"Esta peça não tem linha de corte. Clique em ADICIONAR CORTE E SANGRIA.","Esta pieza no tiene línea de corte. Haz clic en AGREGAR CORTE Y SANGRADO."},
                {"Informe as medidas do corte.","Indica las medidas del corte."},
                {"Nenhum corte do tanque do BriveVo encontrado.","No se encontró ningún corte del tanque de BriveVo."},
                {"Selecione a peça do tanque com a linha de corte.","Selecciona la pieza del tanque con la línea de corte."},
                {"Selecione a peça do tanque.","Selecciona la pieza del tanque."},{"Tipo de corte","Tipo de corte"},
                {"Comprimento","Longitud"},{"Distância","Distancia"},{"Margem da borda","Margen del borde"},{"MEDIDAS","MEDIDAS"},
                {"Plásticos","Plásticos"},{"Aplicar","Aplicar"},
                {"Adicione itens antes de copiar o orçamento.","Agrega elementos antes de copiar el presupuesto."},
                {"Copiar orçamento","Copiar presupuesto"},{"Desconto","Descuento"},{"Descrição","Descripción"},{"Detalhe","Detalle"},
                {"Item adicionado.","Elemento agregado."},{"Nenhum item adicionado ainda.","Aún no hay elementos agregados."},
                {"Orçamento copiado. Cole no WhatsApp ou e-mail.","Presupuesto copiado. Pégalo en WhatsApp o correo."},
                {"PRÉVIA DO ITEM","VISTA PREVIA DEL ELEMENTO"},{"Preencha largura, altura, quantidade e valor por m².","Completa ancho, alto, cantidad y valor por m²."},
                {"Quantidade","Cantidad"},{"Taxa / acréscimo","Tasa / recargo"},
                {"Gerar prova de cor","Generar prueba de color"},
                {"As paletas marcadas estão vazias.","Las paletas marcadas están vacías."},
                {"Correção","Corrección"},{"Gerar QR Code","Generar QR Code"},
                {"O QR aparece aqui","El QR aparece aquí"},{"QR Code de","QR Code de"},
                {"Fundo branco","Fondo blanco"},{"Ignorar fundo branco","Ignorar fondo blanco"},
                {"Adicionar a uma coleção existente","Agregar a una colección existente"},
                {"Criar nova coleção","Crear nueva colección"},{"Coleção","Colección"},
                {"Clique num logo para escolher; clique duplo insere no CorelDRAW.","Haz clic en un logo para elegir; doble clic lo inserta en CorelDRAW."},
                {"Dê um nome ao logo.","Ponle un nombre al logo."},{"Dê um nome à coleção.","Ponle un nombre a la colección."},
                {"Dê um nome à nova coleção.","Ponle un nombre a la nueva colección."},
                {"Escolha a coleção ou dê um nome à nova.","Elige la colección o ponle un nombre a la nueva."},
                {"Escolha a coleção.","Elige la colección."},{"Escolha um logo.","Elige un logo."},
                {"Essa coleção vem com o plugin e não pode ser excluída.","Esa colección viene con el plugin y no se puede eliminar."},
                {"Esse logo vem com o plugin e não pode ser alterado.","Ese logo viene con el plugin y no se puede modificar."},
                {"Esse logo vem com o plugin e não pode ser excluído.","Ese logo viene con el plugin y no se puede eliminar."},
                {"Esse logo vem com o plugin e não pode ser substituído.","Ese logo viene con el plugin y no se puede reemplazar."},
                {"Excluir coleção","Eliminar colección"},{"Excluir logo","Eliminar logo"},
                {"Arquivo do logo não encontrado.","Archivo del logo no encontrado."},
                {"A seleção tem imagem (bitmap). A biblioteca guarda só vetores.","La selección tiene imagen (bitmap). La biblioteca guarda solo vectores."},
                {"Inserir no CorelDRAW","Insertar en CorelDRAW"},{"Já existe uma coleção com esse nome.","Ya existe una colección con ese nombre."},
                {"Nome do logo","Nombre del logo"},
                {"Não consegui importar o logo.","No pude importar el logo."},{"O logo importado está vazio.","El logo importado está vacío."},
                {"Salvar logo","Guardar logo"},{"Substituir logo","Reemplazar logo"},
                {"Selecione no CorelDRAW o vetor novo.","Selecciona en CorelDRAW el vector nuevo."},
                {"Selecione uma imagem ou objeto no CorelDRAW.","Selecciona una imagen u objeto en CorelDRAW."},
                {"Não consegui ler o vetor da seleção.","No pude leer el vector de la selección."},
                {"Só consegui salvar","Solo pude guardar"},
                {"Inserir número","Insertar número"},{"Digite o número (só dígitos).","Escribe el número (solo dígitos)."},
                {"Dê um nome ao estilo.","Ponle un nombre al estilo."},
                {"Dê um nome à subcoleção (ex.: Normal, Sombra).","Ponle un nombre a la subcolección (ej.: Normal, Sombra)."},
                {"Abra uma coleção e escolha o estilo (ou salve um).","Abre una colección y elige el estilo (o guarda uno)."},
                {"Esse estilo vem com o plugin e não pode ser substituído.","Ese estilo viene con el plugin y no se puede reemplazar."},
                {"Essa subcoleção vem com o plugin. Use outro nome.","Esa subcolección viene con el plugin. Usa otro nombre."},
                {"Já existe um estilo com esse nome em","Ya existe un estilo con ese nombre en"},
                {"Nome do estilo novo","Nombre del estilo nuevo"},{"Ordem dos dígitos","Orden de los dígitos"},
                {"Selecione o número no CorelDRAW.","Selecciona el número en CorelDRAW."},
                {"Não consegui inserir o dígito","No pude insertar el dígito"},
                {"Subcoleção","Subcolección"},{"Número","Número"},
                {"Colocar imagem melhorada","Colocar imagen mejorada"},
                {"Nada para vetorizar (imagem vazia ou só fundo branco).","Nada para vectorizar (imagen vacía o solo fondo blanco)."},
                {"Nitidez","Nitidez"},{"Reduzir ruído","Reducir ruido"},{"Saturação","Saturación"},
                {"Selecione uma imagem (ou objeto) no CorelDRAW.","Selecciona una imagen (u objeto) en CorelDRAW."},
                // vetorização
                {"Cor dos pontos","Color de los puntos"},{"Forma do ponto","Forma del punto"},
                {"Ponto máximo","Punto máximo"},{"Ponto mínimo","Punto mínimo"},
                {"Nenhum ponto: a seleção é clara demais ou o ponto mínimo está grande.","Ningún punto: la selección es demasiado clara o el punto mínimo es grande."},
                {"Selecione uma imagem ou objeto.","Selecciona una imagen u objeto."},
                {"Selecione as curvas (ou duas pontas com a ferramenta Forma).","Selecciona las curvas (o dos puntas con la herramienta Forma)."},
                {"Selecione uma curva (ou os nós com a ferramenta Forma).","Selecciona una curva (o los nodos con la herramienta Forma)."},
                {"A ferramenta Impressão precisa do CorelDRAW 64 bits.","La herramienta Impresión necesita CorelDRAW de 64 bits."},
                {"Motor de encaixe não encontrado (rastro_nest.dll). Reinstale o BriveVo.","Motor de acomodo no encontrado (rastro_nest.dll). Reinstala BriveVo."},
                {"Nenhum encaixe salvo ainda. Na ferramenta Impressão, encaixe e clique em SALVAR.","Ningún acomodo guardado aún. En la herramienta Impresión, acomoda y haz clic en GUARDAR."},
                {"Nenhuma peça cabe na cartela informada.","Ninguna pieza cabe en la plancha indicada."},
                {"As margens são maiores que a cartela.","Los márgenes son mayores que la plancha."},
                {"Cartelas","Planchas"},{"Atualizar último","Actualizar último"},
                {"Medida da seleção:","Medida de la selección:"},{"Medir seleção","Medir selección"},
                {"TAMANHO","TAMAÑO"},{"Tamanho entre 5 e 2000 mm.","Tamaño entre 5 y 2000 mm."},
                {"Abra um documento no CorelDRAW primeiro.","Abre un documento en CorelDRAW primero."},
                {"Selecione no CorelDRAW primeiro.","Selecciona en CorelDRAW primero."},
                {"Selecione a peça no CorelDRAW.","Selecciona la pieza en CorelDRAW."},
                {"Selecione uma peça com PowerClip.","Selecciona una pieza con PowerClip."},
                {"Selecione a arte e a peça (o recipiente) juntas.","Selecciona el arte y la pieza (el contenedor) juntos."},
                {"Não consegui ler a seleção.","No pude leer la selección."},
                {"Não consegui ler a linha de corte.","No pude leer la línea de corte."},
                {"Peça não reconhecida na seleção.","Pieza no reconocida en la selección."},
                {"Desfazer","Deshacer"},{"Agora não","Ahora no"},{"Usar neste computador","Usar en esta computadora"},
                {"Clique para escolher","Haz clic para elegir"},
                {"Para usar um plano pago, entre com a conta do site usada na compra.","Para usar un plan de pago, entra con la cuenta del sitio usada en la compra."},
            };
        }
    }
}
